/*
 * Defines a script step that reads one device parameter and stops the script with an ErrorInfo
 * when the value lies outside a configured range. The step is built either directly or from
 * name/value settings. GetSettings writes the same three keys back in a form the settings
 * constructor parses again. At run time ExecuteCustom first checks that the parameter holds a
 * single numeric value, then reads it from the socket and compares it with Lower and Upper,
 * leaving delay and messages untouched.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace Melbevex.Scripting {
    public class InstructionAssertNumericParameter: ScriptInstruction {
        public BksParameterCode Code { get; private set; }
        public double Lower { get; private set; }
        public double Upper { get; private set; }
        public InstructionAssertNumericParameter(BksParameterCode code, double lower, double upper): base(ScriptInstructionIdentifier.ASSERT_NUMERIC_PARAMETER) {
            this.Code = code;
            Lower = lower;
            Upper = upper;
        }
        /// <summary>
        /// Starts from actual_pos with range 0..0. A field is overwritten only when its name
        /// matches after trimming, ignoring case, and its value parses; other entries are skipped,
        /// and a later duplicate wins over an earlier one.
        /// </summary>
        internal InstructionAssertNumericParameter(params(string Name, string Value)[] settings): this(BksParameterCode.actual_pos, 0, 0) {
            foreach((string Name, string Value) setting in settings) {
                // The code value needs at least six characters, and its first two are dropped
                // before hex parsing, so "0x01A2" as written by GetSettings becomes 0x01A2; what
                // those two characters are is not checked.
                if(setting.Name.Trim().Equals("Code", StringComparison.InvariantCultureIgnoreCase) && 6 <= setting.Value.Length && ushort.TryParse(setting.Value.Substring(2), System.Globalization.NumberStyles.HexNumber
#nullable disable // NOTE: USE OF THIS OVERLOADED FUNCTION IS REQUIRED SINCE THE STANDARD FUNCTION IS NOT COMPATIBLE WITH NEW C# VERSION 8 !!
                    , System.Globalization.CultureInfo.InvariantCulture
#nullable restore // NOTE: USE OF THIS OVERLOADED FUNCTION IS REQUIRED SINCE THE STANDARD FUNCTION IS NOT COMPATIBLE WITH NEW C# VERSION 8 !!
                    , out ushort code)) {
                    Code = (BksParameterCode)code;
                } else if (setting.Name.Trim().Equals("Lower", StringComparison.InvariantCultureIgnoreCase)
                    && double.TryParse(setting.Value, System.Globalization.NumberStyles.Float
#nullable disable // NOTE: USE OF THIS OVERLOADED FUNCTION IS REQUIRED SINCE THE STANDARD FUNCTION IS NOT COMPATIBLE WITH NEW C# VERSION 8 !!
                        , System.Globalization.CultureInfo.InvariantCulture
#nullable restore // NOTE: USE OF THIS OVERLOADED FUNCTION IS REQUIRED SINCE THE STANDARD FUNCTION IS NOT COMPATIBLE WITH NEW C# VERSION 8 !!
                        , out double lower))
                    Lower = lower;
                else if (setting.Name.Trim().Equals("Upper", StringComparison.InvariantCultureIgnoreCase)
                    && double.TryParse(setting.Value, System.Globalization.NumberStyles.Float
#nullable disable // NOTE: USE OF THIS OVERLOADED FUNCTION IS REQUIRED SINCE THE STANDARD FUNCTION IS NOT COMPATIBLE WITH NEW C# VERSION 8 !!
                        , System.Globalization.CultureInfo.InvariantCulture
#nullable restore // NOTE: USE OF THIS OVERLOADED FUNCTION IS REQUIRED SINCE THE STANDARD FUNCTION IS NOT COMPATIBLE WITH NEW C# VERSION 8 !!
                        , out double upper))
                    Upper = upper;
            }
        }
        public override string ToString()
            => Localizer.GetString(
                ("{0}: parameter {1} in range {2}..{3}", "{0}: Parameter {1} im Bereich {2}..{3}"),
                base.ToString(), Bks.GetParameterIdentifier(Code), Lower, Upper);
        internal override IEnumerable<(string Key, string Value)> GetSettings() {
            // Keys are lower-cased and the settings constructor matches them ignoring case. Values
            // use four hex digits and invariant culture, so they parse back unchanged whatever the
            // current culture is.
            yield return ("Code".ToLower(), string.Format("0x{0:X4}", (ushort)Code));
            yield return ("Lower".ToLower(), Lower.ToString(System.Globalization.CultureInfo.InvariantCulture));
            yield return ("Upper".ToLower(), Upper.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages) {
            var parameter = socket.CreateParameter(Code);
            // The shape check runs before any read, so a parameter that is not exactly one numeric
            // element fails with its own message instead of reaching the range comparison.
            if(!parameter.HasSingleValue || !parameter.Descriptor.Elements[0].IsNumeric)
                throw new ErrorInfo(Localizer.GetString(
                    ("The parameter {0} does not contain a single numeric value!", "Der Parameter {0} beinhaltet keinen einzelnen numerischen Wert!"),
                    Bks.GetParameterIdentifier(Code)));
            var actual = socket.ReadParameter(parameter);
            if(!actual.GetValue().IsInRange(Lower, Upper))
                throw new ErrorInfo(Localizer.GetString(
                    ("The value {0} of the parameter {1} is not in the range {2}..{3}!", "Der Wert {0} des Parameters {1} liegt nicht im Bereich {2}..{3}!"),
                    actual.GetValue(), Bks.GetParameterIdentifier(Code), Lower, Upper));
            return;
        }
    }
}
