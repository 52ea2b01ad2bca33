/*
 * Lets the user choose a numeric module parameter and enter a value for it, producing a
 * set-parameter script instruction. The constructor fills the drop-down from the module's
 * parameters. EditInstruction preselects the existing code and value, then runs the window
 * modally. OnInputChanged rebuilds the instruction from the current inputs whenever both parse.
 * The drop-down text is the only link between a selection and its code, so its "0x" plus four hex
 * digits prefix must stay in step with both parsers.
 */
using Melbevex.Controls;
using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.IO;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Scripting
{
    /// <summary>
    /// Interaction logic for EditSetNumericParameter.xaml
    /// </summary>
    public partial class EditSetNumericParameter : ZoomableWindow
    {
        /// <summary>
        /// Starts as the instruction passed to EditInstruction and is replaced by a new one
        /// whenever the inputs are valid; on OK it is returned as is.
        /// </summary>
        private InstructionSetNumericParameter instruction = null;

        public EditSetNumericParameter(string title, ModuleItem module)
        {
            InitializeComponent();

            this.Owner = MainWindow.Current;
            this.ZoomRatio = MainWindow.Current.ZoomRatio;
            Title = title;

            // Only readable and writable single-value parameters whose first element is numeric
            // and neither ENUM nor INVALID are offered.
            module.Parameters.FindAll(i => i.Descriptor.Read != BksUserLevel.NO_ACCESS &&
                                            i.Descriptor.Write != BksUserLevel.NO_ACCESS &&
                                            i.HasSingleValue &&
                                            i.Descriptor.Elements[0].IsNumeric &&
                                            i.Descriptor.Elements[0].Type != JsonSocketDataType.ENUM &&
                                            i.Descriptor.Elements[0].Type != JsonSocketDataType.INVALID)
                .ForEach(i => this.dropDownCode.Items.Add($"{i.Descriptor.CodeAsHex} {i.Descriptor.Name}"));

            textBlockCode.Text = Localizer.GetString(("Parameter", "Parameter"));
            textBlockValue.Text = Localizer.GetString(("Value", "Wert"));
            textEditValue.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
            roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
            roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
        }

        private void OnInputChanged(object sender, EventArgs e)
        {
            BksParameterCode? code = null;
            // The selected text is assumed to begin with "0x" and four hex digits: for "0x01A2
            // Speed", Substring(2, 4) gives "01A2", which parses to 418.
            if (dropDownCode.SelectedItem != null &&
                UInt16.TryParse(dropDownCode.SelectedItem.ToString().Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 u16code))
            {
                code = (BksParameterCode)u16code;
            }

            double? value = null;
            // The value is parsed with the current culture, the same culture its ToString in
            // EditInstruction writes with.
            if (double.TryParse(textEditValue.Text, out double f))
            {
                value = Utils.RoundDouble(f, 6);
            }
            // The assignment inside the condition also enables OK only when both code and value
            // parsed, so OK can never return an incomplete instruction.
            if ((roundButtonOk.IsEnabled = (code != null && value != null)))
            {
                instruction = new InstructionSetNumericParameter(code.Value, value.Value);
            }
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public bool EditInstruction(InstructionSetNumericParameter instruction, out ScriptInstruction result)
        {
            result = null;
            this.instruction = instruction;

            // code
            for (int i = 0; i < dropDownCode.Items.Count; i++)
            {
                // The comparison uses the same four-digit hex prefix as the parse above; if no
                // item matches, nothing is selected.
                if (dropDownCode.Items[i].ToString().StartsWith($"0x{(UInt16)instruction.Code:X4}"))
                {
                    dropDownCode.SelectedIndex = i;
                    break;
                }
            }

            // value
            textEditValue.Text = instruction.Value.ToString();

            if (MainWindow.ExecuteModal(this))
            {
                result = this.instruction;
            }
            return (result != null);
        }
    }
}
