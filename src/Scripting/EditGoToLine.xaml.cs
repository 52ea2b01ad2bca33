/*
 * Edits a go-to-line instruction made of a target line number and an optional iteration limit.
 * EditInstruction loads an instruction and shows the window modally. OnInputChanged rebuilds the
 * instruction field from the controls and switches OK on or off, and the OK click closes with a
 * positive result so EditInstruction returns the rebuilt instruction.
 */
namespace Melbevex.Scripting
{
    using Melbevex.Controls;
    using Selvinex.Common;
    using System;
    using System.Windows;

    public partial class EditGoToLine : ZoomableWindow
    {
        private InstructionGoToLine instruction;

        public EditGoToLine(string title)
        {
            this.InitializeComponent();
            this.Owner = MainWindow.Current;
            this.ZoomRatio = MainWindow.Current.ZoomRatio;
            this.Title = title;
            this.textBlockNumber.Text = Localizer.GetString(("Line", "Zeile"));
            this.toggleBoxLimitation.Caption = Localizer.GetString(("Limit iterations", "Iterationen begrenzen"));
            this.textEditNumber.HintEmpty = this.textEditLimitation.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
            this.roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
            this.roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
        }

        private void OnInputChanged(object sender, EventArgs e)
        {
            if (sender == this.toggleBoxLimitation)
            {
                // Checking the toggle enables the limit field and seeds it with 0. Unchecking
                // disables the field and clears it.
                this.textEditLimitation.Text = (this.textEditLimitation.IsEnabled = this.toggleBoxLimitation.IsChecked) ? 0.ToString() : string.Empty;
            }

            uint? limitation = null;

            // The limit is used only while the toggle is checked. Text that is not an unsigned
            // integer gives no limit.
            if (this.toggleBoxLimitation.IsChecked && uint.TryParse(this.textEditLimitation.Text, out uint limit))
            {
                limitation = limit;
            }

            // OK depends only on the line number parsing as an unsigned integer. For example, "12"
            // enables it, while "-1" or empty text disables it.
            if (this.roundButtonOk.IsEnabled = uint.TryParse(this.textEditNumber.Text, out uint number))
            {
                this.instruction = new InstructionGoToLine(number, limitation);
            }
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public bool EditInstruction(InstructionGoToLine instruction, out ScriptInstruction result)
        {
            result = null;

            this.instruction = instruction;
            this.textEditNumber.Text = instruction.Number.ToString();

            if (this.toggleBoxLimitation.IsChecked = instruction.Limitation != null)
            {
                // The limit is written after the toggle is set, so the stored value replaces any 0
                // that the toggle handling puts into the field.
                this.textEditLimitation.Text = instruction.Limitation.ToString();
            }

            if (MainWindow.ExecuteModal(this))
            {
                result = this.instruction;
            }

            return result != null;
        }
    }
}
