/*
 * Script step without settings that brings the device into an operational state by stopping and
 * acknowledging, then checks for a remaining error.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System.Collections.Generic;

namespace Melbevex.Scripting
{
    public class InstructionSetOperational : ScriptInstruction
    {
        public InstructionSetOperational()
        : base(ScriptInstructionIdentifier.SET_OPERATIONAL)
        {
        }

        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            return new (string Setting, string Value)[0];
        }

        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            // On the first execution it sends a fast stop, then the same flag with an acknowledge,
            // and sets a delay of 100 before returning. On any later execution it reads the status
            // and throws if the error flag is still set.
            if (IsNeverExecuted)
            {
                socket.WriteControl(BksControlFlags.FastStop);
                socket.WriteControl(BksControlFlags.FastStop | BksControlFlags.Ack);
                delay = 100;
                return;
            }
            var status = socket.ReadStatus();
            if (status.Flags.HasFlag(BksStatusFlags.Error)) throw new ErrorInfo(Localizer.GetString(("The error {0} is not acknowledgeable!", "Der Fehler {0} ist nicht quittierbar!"), status.ErrorCode));
        }
    }
}
