/*
 * Provides a modal dialog that edits a jog-to-block instruction with both a movement direction and
 * a velocity. EditInstruction preselects both from the given instruction and shows the dialog
 * modally. OnInputChanged rebuilds the instruction from the current inputs and enables OK only
 * when a direction is chosen and a velocity is available. Velocity uses Minimum and Maximum
 * presets, stored as double.MinValue and double.MaxValue, or a custom typed value.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Melbevex.Controls;
using Selvinex.Common;

namespace Melbevex.Scripting
{
    /// <summary>
    /// Interaktionslogik für EditJogToBlockV52.xaml
    /// </summary>
    public partial class EditJogToBlockV52 : ZoomableWindow
    {
        /// <summary>
        /// Replaced by OnInputChanged whenever the inputs are valid, and returned by
        /// EditInstruction on confirmation.
        /// </summary>
        InstructionJogToBlockV52 instruction;

        public EditJogToBlockV52(string title)
        {
            InitializeComponent();

            Owner = MainWindow.Current;
            ZoomRatio = MainWindow.Current.ZoomRatio;

            Title = title;

            textBlockDirection.Text =
                Localizer.GetString(("Movement direction", "Bewegungsrichtung"));
            dropDownDirection.Items.Add(
                Localizer.GetString(("positive", "positiv")));
            dropDownDirection.Items.Add(
                Localizer.GetString(("negative", "negativ")));

            textBlockVelocity.Text =
                Localizer.GetString(("Velocity [mm/s]", "Geschwindigkeit [mm/s]"));
            // Indexes 0 Minimum, 1 Maximum and 2 Custom; there is no Automatic entry, so a
            // velocity is always required.
            dropDownVelocity.Items.Add(
                Localizer.GetString(("Minimum", "Minimum")));
            dropDownVelocity.Items.Add(
                Localizer.GetString(("Maximum", "Maximum")));
            dropDownVelocity.Items.Add(
                Localizer.GetString(("Custom", "Benutzerdefiniert")));

            textEditVelocity.HintEmpty =
                Localizer.GetString(("No input", "Keine Eingabe"));

            roundButtonOk.Caption =
                Localizer.GetString((Localizer.TEXT_BUTTON_OK));
            roundButtonCancel.Caption =
                Localizer.GetString((Localizer.TEXT_BUTTON_CANCEL));
        }

        private void OnInputChanged(object sender, EventArgs e)
        {
            if (sender == dropDownVelocity)
            {
                // The assignment enables the text field only for Custom (index 2) and seeds it
                // with "0"; the presets show a localized "auto" instead.
                if (textEditVelocity.IsEnabled = dropDownVelocity.SelectedIndex > 1)
                {
                    textEditVelocity.Text = 0.ToString();
                }
                else
                {
                    textEditVelocity.Text =
                        Localizer.GetString(("auto", "auto"));
                }
            }

            double? velocity = null;

            // Presets map to the double.MinValue/MaxValue sentinels that EditInstruction
            // recognizes when reloading.
            if (dropDownVelocity.SelectedIndex == 0)
            {
                velocity = double.MinValue;
            }
            else if (dropDownVelocity.SelectedIndex == 1)
            {
                velocity = double.MaxValue;
            }
            else if (double.TryParse(textEditVelocity.Text, out double customVelocity))
            {
                velocity = Utils.RoundDouble(customVelocity, 6);
            }

            // OK needs both a direction and a parsed velocity; if either is missing, the previous
            // instruction is kept.
            if (roundButtonOk.IsEnabled = dropDownDirection.SelectedIndex >= 0 && velocity.HasValue)
            {
                instruction = new InstructionJogToBlockV52(dropDownDirection.SelectedIndex == 0, (double)velocity);
            }
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public bool EditInstruction(InstructionJogToBlockV52 instruction, out ScriptInstruction result)
        {
            result = null;
            this.instruction = instruction;

            dropDownDirection.SelectedIndex = instruction.Positive ? 0 : 1;

            // Any velocity other than the two sentinels is shown as Custom with its value as text.
            if (instruction.Velocity == double.MinValue)
            {
                dropDownVelocity.SelectedIndex = 0;
            }
            else if (instruction.Velocity == double.MaxValue)
            {
                dropDownVelocity.SelectedIndex = 1;
            }
            else
            {
                dropDownVelocity.SelectedIndex = 2;
                textEditVelocity.Text = instruction.Velocity.ToString();
            }

            // Modal dialog
            if (MainWindow.ExecuteModal(this))
            {
                result = this.instruction;
            }

            return result != null;
        }
    }
}
