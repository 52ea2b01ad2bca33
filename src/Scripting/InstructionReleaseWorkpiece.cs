/*
 * Releases a gripped workpiece in two phases. While IsNeverExecuted is set, it writes FastStop,
 * then ReleaseWp together with FastStop, and asks for a 100 ms delay. Later calls poll the status.
 * An error flag or a not-feasible warning throws an ErrorInfo, and otherwise the step keeps asking
 * for 100 ms until PosReached is set.
 */
using System;
using System.Collections.Generic;
using Selvinex.BKS;
using static Selvinex.BKS.Bks;
using static Selvinex.BKS.BksControlFlags;
using static Selvinex.BKS.BksStatusFlags;
using Common = Selvinex.Common;

namespace Melbevex.Scripting
{
    /// <summary>
    /// A script to release a gripped workpiece.
    /// </summary>
    public class InstructionReleaseWorkpiece : ScriptInstruction
    {
        public InstructionReleaseWorkpiece() : base(ScriptInstructionIdentifier.RELEASE_WORKPIECE){}

        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            // The instruction has no parameters, so it yields no settings.
            yield break;
        }

        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            if (IsNeverExecuted)
            {
                socket.WriteControl(FastStop);
                socket.WriteControl(ReleaseWp | FastStop);
                delay = 100;
            }
            else
            {
                StatusInfo status = socket.ReadStatus();
                if (status.Flags.HasFlag(Error))
                    throw new Common.ErrorInfo(Common.Localizer.GetString(
                        ("The execution is aborted with the error {0}!",
                        "Die Ausführung ist mit dem Fehler {0} abgebrochen!"),
                        status.ErrorCode));

                // Only the not-feasible warning aborts the step; other warning codes fall through
                // to the position check.
                if (status.WarningCode == BksErrorCode.WRN_NOT_FEASIBLE)
                {
                    Common.ErrorInfo error = new Common.ErrorInfo(Common.Localizer.GetString(
                        ("The execution is aborted with the warning {0}!",
                        "Die Ausführung ist mit der Warnung {0} abgebrochen!"),
                        status.WarningCode));
                    // The notice is added only when the WpGripped state is inactive at the time of
                    // the warning.
                    if (!status.Flags.HasFlag(WpGripped))
                    {
                        error.AddNotice(Common.Localizer.GetString(
                            ("The state '{0}' is not active",
                            "Der Zustand '{0}' ist nicht aktiv"),
                            Common.Localizer.GetString(WpGripped)));
                    }
                    throw error;
                }
                // While PosReached is clear, polling repeats every 100 ms; once it is set, delay
                // is left as passed in.
                if (!status.Flags.HasFlag(PosReached))
                {
                    delay = 100;
                }
            }
        }
    }
}
