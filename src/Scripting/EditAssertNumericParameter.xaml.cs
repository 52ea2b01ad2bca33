/*
 * Lets the user pick a read-only numeric parameter of a module and enter a minimum and a maximum
 * for it. EditInstruction loads an existing instruction into the controls and shows the window
 * modally. OnInputChanged rebuilds the instruction field from valid input and switches the OK
 * button on or off, and the OK click ends the dialog with a positive result.
 */
namespace Melbevex.Scripting
{
    using Melbevex.Controls;
    using Selvinex.BKS;
    using Selvinex.Common;
    using System;
    using System.Globalization;
    using System.Windows;

    public partial class EditAssertNumericParameter : ZoomableWindow
    {
        private InstructionAssertNumericParameter instruction;

        public EditAssertNumericParameter(string title, ModuleItem module)
        {
            this.InitializeComponent();
            this.Owner = MainWindow.Current;
            this.ZoomRatio = MainWindow.Current.ZoomRatio;
            this.Title = title;
            // Lists only parameters that can be read but not written, hold a single value, and
            // whose first element is numeric but neither ENUM nor STRING. Each entry is the hex
            // code, a space, then the name.
            module.Parameters.FindAll(i => i.Descriptor.Read != BksUserLevel.NO_ACCESS && i.Descriptor.Write == BksUserLevel.NO_ACCESS && (i.HasSingleValue && (i.Descriptor.Elements[0].IsNumeric && i.Descriptor.Elements[0].Type != Selvinex.IO.JsonSocketDataType.ENUM && i.Descriptor.Elements[0].Type != Selvinex.IO.JsonSocketDataType.STRING))).ForEach(i => _ = this.dropDownCode.Items.Add(i.Descriptor.CodeAsHex + " " + i.Descriptor.Name));
            this.textBlockCode.Text = Localizer.GetString(("Parameter", "Parameter"));
            this.textBlockLower.Text = Localizer.GetString(("Minimum", "Minimum"));
            this.textBlockUpper.Text = Localizer.GetString(("Maximum", "Maximum"));
            this.textEditLower.HintEmpty = this.textEditUpper.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
            this.roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
            this.roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
        }

        private void OnInputChanged(object sender, EventArgs e)
        {
            BksParameterCode? code = null;

            // Reads the four characters after a two-character prefix as hex. For example, an entry
            // starting "0x00FF" gives "00FF", which is 255. An entry of another shape fails the
            // parse and leaves code null.
            if (this.dropDownCode.SelectedItem != null && ushort.TryParse(this.dropDownCode.SelectedItem.ToString().Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort codeNumber))
            {
                code = (BksParameterCode)codeNumber;
            }

            double? lower = null;

            if (double.TryParse(this.textEditLower.Text, out double lowerValue))
            {
                lower = Utils.RoundDouble(lowerValue, 6);
            }

            double? upper = null;

            if (double.TryParse(this.textEditUpper.Text, out double upperValue))
            {
                upper = Utils.RoundDouble(upperValue, 6);
            }

            // OK is enabled only when a parameter and both bounds are set and lower is not above
            // upper, so equal bounds are accepted. Invalid input keeps the earlier instruction in
            // the field but disables OK.
            if (this.roundButtonOk.IsEnabled = code != null && lower != null && upper != null && lower <= upper)
            {
                this.instruction = new InstructionAssertNumericParameter(code.Value, lower.Value, upper.Value);
            }
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public bool EditInstruction(InstructionAssertNumericParameter instruction, out ScriptInstruction result)
        {
            result = null;

            this.instruction = instruction;

            for (int index = 0; index < this.dropDownCode.Items.Count; index++)
            {
                // Selects the first entry whose text begins with "0x" and the code as four
                // uppercase hex digits. If no entry matches, the selection stays as it was.
                if (this.dropDownCode.Items[index].ToString().StartsWith($"0x{(ushort)instruction.Code:X4}"))
                {
                    this.dropDownCode.SelectedIndex = index;

                    break;
                }
            }

            this.textEditLower.Text = instruction.Lower.ToString();
            this.textEditUpper.Text = instruction.Upper.ToString();

            if (MainWindow.ExecuteModal(this))
            {
                // This is the instance last built by OnInputChanged, or the one passed in if no
                // valid rebuild happened.
                result = this.instruction;
            }

            return result != null;
        }
    }
}
