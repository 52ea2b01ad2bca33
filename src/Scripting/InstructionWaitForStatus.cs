/*
 * Represents a script step that polls the device status until the wanted flags are present or a
 * timeout expires. The deadline is fixed on the first execution. Each execution reads the status
 * once. While the condition fails and time remains, it sets a delay of at most 100 and returns
 * rather than waiting itself. After the deadline it throws an error that names the wanted and the
 * current flags.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Melbevex.Scripting
{
    public class InstructionWaitForStatus : ScriptInstruction
    {
        public BksStatusFlags Flags { get; private set; }
        public bool Exact { get; private set; }
        public uint Timeout { get; private set; }
        /// <summary>
        /// Set from Timeout in milliseconds on the first execution and reused by the later
        /// executions.
        /// </summary>
        private DateTime deadline;

        public InstructionWaitForStatus(BksStatusFlags flags, bool exact, uint timeout)
        : base(ScriptInstructionIdentifier.WAIT_FOR_STATUS)
        {
            Flags = flags;
            Exact = exact;
            Timeout = timeout;
        }

        /// <summary>
        /// Defaults to the Error flag, inclusive matching and a zero timeout. Unknown names or
        /// unparsable values leave these defaults unchanged.
        /// </summary>
        internal InstructionWaitForStatus(params (string, string)[] settings)
        : this(BksStatusFlags.Error, false, 0)
        {
            foreach ((var Name, var Value) in settings)
            {
                if (Name.Trim().Equals(nameof(Flags), StringComparison.InvariantCultureIgnoreCase) &&
                    uint.TryParse(Value.Replace("-", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var flags))
                {
                    Flags = (BksStatusFlags)flags;
                }
                else if (Name.Trim().Equals(nameof(Exact), StringComparison.InvariantCultureIgnoreCase) &&
                         TryStringToBoolean(Value, out var exact))
                {
                    Exact = exact;
                }
                else if (Name.Trim().Equals(nameof(Timeout), StringComparison.InvariantCultureIgnoreCase) &&
                         uint.TryParse(Value, out var timeout))
                {
                    Timeout = timeout;
                }
            }
        }

        public override string ToString()
        {
            return Localizer.GetString(
                ("{0}: bits '{1}' {2}, timeout {3} ms",
                "{0}: Bits '{1}' {2}, Timeout {3} ms"),
                base.ToString(),
                string.Join(" + ", Bks.GetStatusShortNames(Flags)),
                Localizer.GetString(Exact ? ("exact", "exakt") : ("inclusive", "inklusiv")),
                Timeout);
        }

        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            yield return (nameof(Flags).ToLower(), BitConverter.ToString(Bytes.Extract(BitConverter.GetBytes((uint)Flags), 0, 4, true)));
            yield return (nameof(Exact).ToLower(), BooleanToString(Exact));
            yield return (nameof(Timeout).ToLower(), Timeout.ToString());
        }

        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            if (IsNeverExecuted) deadline = DateTime.Now.AddMilliseconds(Timeout);
            var status = socket.ReadStatus();
            // Exact mode needs the status to equal Flags bit for bit. Inclusive mode only needs
            // every bit of Flags to be set, so extra status bits are allowed.
            if (Exact ? status.Flags != Flags : !status.Flags.HasFlag(Flags))
            {
                var left = (deadline - DateTime.Now).TotalMilliseconds;
                if (left > 0)
                {
                    // The delay is the remaining time rounded up and capped at 100: 37.2 ms left
                    // gives 38, and 250 ms left gives 100. With a zero timeout, an unmet condition
                    // throws on the first execution.
                    delay = Math.Min((uint)Math.Ceiling(left), 100);
                    return;
                }
                throw new ErrorInfo(
                    Localizer.GetString(("The {0} status '{1}' is not reached!", "Der {0} Status '{1}' ist nicht erreicht!"), Localizer.GetString(Exact ? ("exact", "exakte") : ("inclusive", "inklusive")), string.Join(" + ", Bks.GetStatusShortNames(Flags))),
                    Localizer.GetString(("Current status = {0}", "Aktueller Status = {0}"), string.Join(" + ", Bks.GetStatusShortNames(status.Flags))));
            }
        }
    }
}
