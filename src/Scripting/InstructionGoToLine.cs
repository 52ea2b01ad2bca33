/*
 * Defines a script step that holds a target line number and an optional iteration limit, and
 * counts its executions since the last Initialize. Each execution increments the counter. When a
 * limit is set, it also adds a message with either the remaining iterations or the notice that the
 * limit is reached. HasExpired exposes that state, and the class itself performs no jump.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace Melbevex.Scripting {
    public class InstructionGoToLine: ScriptInstruction {
        private uint counter;
        public uint Number { get; private set; }
        public uint? Limitation { get; private set; }
        /// <summary>
        /// Without a limit the counter is compared with uint.MaxValue, which it cannot exceed, so
        /// the step never expires. With a limit of 3 it expires on the fourth execution.
        /// </summary>
        public bool HasExpired => counter > (Limitation ?? uint.MaxValue);
        public InstructionGoToLine(uint number, uint? limitation): base(ScriptInstructionIdentifier.GO_TO_LINE) {
            this.Number = number;
            this.Limitation = limitation;
        }
        internal InstructionGoToLine(params (string Name, string Value)[] settings): this(1, null) {
            foreach((string Name, string Value) setting in settings) {
                if(setting.Name.Trim().Equals("Number", StringComparison.InvariantCultureIgnoreCase) && uint.TryParse(setting.Value, out uint number))
                    Number = number;
                else if (setting.Name.Trim().Equals("Limitation", StringComparison.InvariantCultureIgnoreCase) && uint.TryParse(setting.Value, out uint limitation))
                    Limitation = limitation;
            }
        }
        public override string ToString()
            => Localizer.GetString(
                ("{0}: line {1}{2}", "{0}: Zeile {1}{2}"),
                base.ToString(), Number, Limitation.HasValue ? Localizer.GetString((", iterations {0}", ", Iterationen {0}"), Limitation) : string.Empty);
        internal override IEnumerable<(string Key, string Value)> GetSettings() {
            yield return ("Number".ToLower(), Number.ToString());
            if(Limitation.HasValue)
                yield return ("Limitation".ToLower(), Limitation.ToString());
        }
        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages) {
            counter++;
            if (Limitation.HasValue) {
                // With a limit of 3 the first three executions report 3, 2 and 1 remaining, and
                // every later one reports that the maximum is reached.
                if(Limitation >= counter)
                    messages.Add(Localizer.GetString(
                    ("Remained iterations = {0}", "Verbleibende Iterationen = {0}"),
                    Limitation - counter + 1));
                else
                    messages.Add(Localizer.GetString(("The maximum of iterations is reached", "Die maximale Anzahl der Iterationen ist erreicht")));
            }
        }
        public override void Initialize() => counter = 0;
    }
}
