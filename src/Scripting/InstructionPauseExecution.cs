using System;
using System.Collections.Generic;
using System.Text;
using Selvinex.BKS;
using static Selvinex.BKS.Bks;
using Common = Selvinex.Common;

namespace Melbevex.Scripting
{
    /// <summary>
    /// A script to pause execution for a given time.
    /// </summary>
    public class InstructionPauseExecution : ScriptInstruction
    {
        /// <summary>
        /// Gets the time to delay execution in ms
        /// </summary>
        public uint Delay { get; private set; }

        /// <summary>
        /// Creates a new InstructionPauseExecution with the given delay
        /// </summary>
        /// <param name="delay">The delay to set in ms</param>
        public InstructionPauseExecution(uint delay) : base(ScriptInstructionIdentifier.PAUSE_EXECUTION) 
        {
            Delay = delay;
        }

        /// <summary>
        /// Creates an instruction with the given settings.
        /// </summary>
        /// <param name="settings">A variable number of Tuples where first item is the name of the parameter and second item its value</param>
        internal InstructionPauseExecution(params (string name, string value)[] settings) : this(0)
        {
            // A missing, negative or non-numeric delay leaves Delay at 0, so the pause takes no
            // time.
            foreach ((string name, string value) in settings)
            {
                if (name.Trim().Equals(nameof(Delay), StringComparison.InvariantCultureIgnoreCase) 
                    && uint.TryParse(value, out uint delay))
                {
                    Delay = delay;
                }
            }
        }

        public override string ToString()
        {
            // Duration is shown in ms, as the delay is stored.
            return $"{Common.Localizer.GetString(("{0}: duration {1} ms", "{0}: Dauer {1} ms"), base.ToString(), Delay)}";
        }

        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            yield return (nameof(Delay).ToLower(), Delay.ToString());
        }

        /// <summary>
        /// Only the first call sets the delay; the next call leaves it unchanged, which ends the
        /// pause.
        /// </summary>
        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            if (IsNeverExecuted)
            {
                delay = Delay;
            }
        }
    }
}
