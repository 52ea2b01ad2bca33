/*
 * Represents one script step that writes a single numeric device parameter. It round-trips through
 * settings pairs, with the code stored as four hex digits after a 0x prefix. On execution it
 * validates the value against the parameter's descriptor before writing it.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Melbevex.Scripting
{
    public class InstructionSetNumericParameter : ScriptInstruction
    {
        public BksParameterCode Code { get; private set; }
        public double Value { get; private set; }

        public InstructionSetNumericParameter(BksParameterCode code, double value)
        : base(ScriptInstructionIdentifier.SET_NUMERIC_PARAMETER)
        {
            Code = code;
            Value = value;
        }

        /// <summary>
        /// Defaults to set_pos with value 0. Pairs with unknown names or unparsable values are
        /// skipped and leave the current values unchanged.
        /// </summary>
        internal InstructionSetNumericParameter(params (string, string)[] settings)
        : this(BksParameterCode.set_pos, 0)
        {
            foreach ((var Name, var Value) in settings)
            {
                // The first two characters, the 0x written by GetSettings, are skipped, so 0x0101
                // parses as hex 0101. Strings shorter than six characters are rejected by the
                // length check.
                if (Name.Trim().Equals(nameof(Code), StringComparison.InvariantCultureIgnoreCase) &&
                    Value.Length >= 6 &&
                    ushort.TryParse(Value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code))
                {
                    Code = (BksParameterCode)code;
                }
                else if (Name.Trim().Equals(nameof(Value), StringComparison.InvariantCultureIgnoreCase) &&
                         double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    this.Value = value;
                }
            }
        }

        public override string ToString()
        {
            return Localizer.GetString(("{0}: parameter {1} = {2}", "{0}: Parameter {1} = {2}"), base.ToString(), Bks.GetParameterIdentifier(Code), Value);
        }

        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            yield return (nameof(Code).ToLower(), $"0x{(ushort)Code:X4}");
            yield return (nameof(Value).ToLower(), Value.ToString(CultureInfo.InvariantCulture));
        }

        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            // The parameter object is written only after both checks pass. It must hold exactly
            // one numeric element, and the value set on it must not be out of range. Otherwise
            // ErrorInfo is thrown, naming the descriptor's minimum and maximum, and nothing
            // reaches the device.
            var parameter = socket.CreateParameter(Code);
            if (!parameter.HasSingleValue || !parameter.Descriptor.Elements[0].IsNumeric) throw new ErrorInfo(Localizer.GetString(("The parameter {0} does not contain a single numeric value!", "Der Parameter {0} beinhaltet keinen einzelnen numerischen Wert!"), Bks.GetParameterIdentifier(Code)));
            parameter.SetValue(Value);
            if (parameter.GetValidity() == AdiParameterValidity.OutOfRange) throw new ErrorInfo(Localizer.GetString(("The value {0} for the parameter {1} is not in the valid range {2}..{3}!", "Der Wert {0} für den Parameter {1} liegt nicht im gültigen Bereich {2}..{3}!"), Value, Bks.GetParameterIdentifier(Code), parameter.Descriptor.Elements[0].Minimum, parameter.Descriptor.Elements[0].Maximum));
            socket.WriteParameter(parameter);
        }
    }
}
