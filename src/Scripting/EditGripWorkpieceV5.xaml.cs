/*
 * Provides a zoomable modal dialog for editing the parameters of a workpiece-gripping script
 * instruction: grip direction, force, velocity, expected position and the GPE option.
 * EditInstruction loads an existing instruction into the drop-downs and text fields, then shows
 * the dialog through MainWindow.ExecuteModal. OnInputChanged turns the current inputs back into a
 * new instruction whenever they are valid, and enables the OK button only in that case. Force,
 * velocity and position share one pattern: a drop-down picks a preset or Custom, and only Custom
 * enables its text field for a numeric value.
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
    /// Interaction logic for EditGripWorkpieceV5.xaml
    /// </summary>
    public partial class EditGripWorkpieceV5 : ZoomableWindow
    {
        /// <summary>
        /// Starts as the instruction passed to EditInstruction and is replaced by OnInputChanged
        /// each time the inputs form a valid instruction; it is what EditInstruction returns on
        /// confirmation.
        /// </summary>
        InstructionGripWorkpieceV5 instruction;

        /// <summary>
        /// Sets the owner and zoom from MainWindow.Current, then fills every drop-down whose item
        /// positions the index checks below depend on.
        /// </summary>
        public EditGripWorkpieceV5(string title)
        {
            InitializeComponent();

            Owner = MainWindow.Current;
            ZoomRatio = MainWindow.Current.ZoomRatio;

            Title = title;

            textBlockDirection.Text = 
                Localizer.GetString(("Grip direction", "Greifrichtung"));
            // Index 0 is outer gripping, which both OnInputChanged and EditInstruction treat as
            // Outer == true.
            dropDownDirection.Items.Add(
                Localizer.GetString(("Outer gripping", "Außen Greifen")));
            dropDownDirection.Items.Add(
                Localizer.GetString(("Inner gripping", "Innen Greifen")));

            textBlockForce.Text =
                Localizer.GetString(("Grip force [%]", "Greifkraft [%]"));
            // Indexes 0 Minimum, 1 Maximum and 2 Custom map to double.MinValue, double.MaxValue
            // and a typed percentage.
            dropDownForce.Items.Add(
                Localizer.GetString(("Minimum", "Minimum")));
            dropDownForce.Items.Add(
                Localizer.GetString(("Maximum", "Maximum")));
            dropDownForce.Items.Add(
                Localizer.GetString(("Custom", "Benutzerdefiniert")));

            textBlockVelocity.Text =
                Localizer.GetString(("Grip velocity [mm/s]", "Greifgeschwindigkeit [mm/s]"));
            // Index 0 Automatic means no velocity (null), 1 and 2 are the MinValue/MaxValue
            // presets, and 3 is Custom.
            dropDownVelocity.Items.Add(
                Localizer.GetString(("Automatic", "Automatisch")));
            dropDownVelocity.Items.Add(
                Localizer.GetString(("Minimum", "Minimum")));
            dropDownVelocity.Items.Add(
                Localizer.GetString(("Maximum", "Maximum")));
            dropDownVelocity.Items.Add(
                Localizer.GetString(("Custom", "Benutzerdefiniert")));

            textBlockPosition.Text =
                Localizer.GetString(("Expected workpiece position [mm]", "Erwartete Werkstückposition [mm]"));
            // Index 0 Automatic gives a null position, and index 1 uses the typed value.
            dropDownPosition.Items.Add(
                Localizer.GetString(("Automatic", "Automatisch")));
            dropDownPosition.Items.Add(
                Localizer.GetString(("Custom", "Benutzerdefiniert")));

            textEditForce.HintEmpty =
            textEditVelocity.HintEmpty =
            textEditPosition.HintEmpty =
                Localizer.GetString(("No input", "Keine Eingabe"));

            textBlockGpe.Text =
                Localizer.GetString((Localizer.TEXT_CHECK_BOX_GPE));
            textBlockGpeHint.ToolTip = 
                Localizer.GetString((Localizer.TEXT_TOOL_TIP_GPE_EXPLANATION));

            roundButtonOk.Caption =
                Localizer.GetString((Localizer.TEXT_BUTTON_OK));
            roundButtonCancel.Caption =
                Localizer.GetString((Localizer.TEXT_BUTTON_CANCEL));
        }

        /// <summary>
        /// Runs for changes to any input; the sender checks only reset the text field of a
        /// drop-down that changed, while the validation below always re-evaluates all inputs.
        /// </summary>
        private void OnInputChanged(object sender, EventArgs e)
        {
            if (sender == dropDownForce)
            {
                // The assignment both enables the field and tests it, so only Custom (index 2)
                // makes it editable; choosing Custom starts the field at "0", and the presets show
                // a localized "auto".
                if (textEditForce.IsEnabled = dropDownForce.SelectedIndex > 1)
                {
                    textEditForce.Text = 0.ToString();
                }
                else
                {
                    textEditForce.Text =
                        Localizer.GetString(("auto", "auto"));
                }
            }

            if (sender == dropDownVelocity)
            {
                if (textEditVelocity.IsEnabled = dropDownVelocity.SelectedIndex > 2)
                {
                    textEditVelocity.Text = 0.ToString();
                }
                else
                {
                    textEditVelocity.Text =
                        Localizer.GetString(("auto", "auto"));
                }
            }

            if (sender == dropDownPosition)
            {
                if (textEditPosition.IsEnabled = dropDownPosition.SelectedIndex > 0)
                {
                    textEditPosition.Text = 0.ToString();
                }
                else
                {
                    textEditPosition.Text =
                        Localizer.GetString(("auto", "auto"));
                }
            }

            // Each value stays null when its input cannot be used, and a null value later blocks
            // the OK button.
            double? force = null, velocity = null, position = null;

            if (dropDownForce.SelectedIndex == 0)
            {
                force = double.MinValue;
            }
            else if (dropDownForce.SelectedIndex == 1)
            {
                force = double.MaxValue;
            }
            else
            {
                // Custom force must parse as a byte, so only whole numbers 0 to 255 count: "50"
                // gives 50.0, while "300" or "12.5" leave force null.
                byte force_percent;
                if (byte.TryParse(textEditForce.Text, out force_percent))
                {
                    force = force_percent;
                }
            }

            // With Automatic (index 0) velocity stays null on purpose; that is still valid, unlike
            // an unparsable custom entry.
            if (dropDownVelocity.SelectedIndex > 0)
            {
                if (dropDownVelocity.SelectedIndex == 1)
                {
                    velocity = double.MinValue;
                }
                else if (dropDownVelocity.SelectedIndex == 2)
                {
                    velocity = double.MaxValue;
                }
                else if (double.TryParse(textEditVelocity.Text, out double customVelocity))
                {
                    velocity = customVelocity;
                }
            }

            // A custom position is rounded via Utils.RoundDouble with 6 before use; an unparsable
            // entry leaves it null and fails validation.
            if (dropDownPosition.SelectedIndex == 1 && double.TryParse(textEditPosition.Text, out double pos))
            {
                position = Utils.RoundDouble(pos, 6);
            }

            // OK is enabled only if force parsed and velocity and position are either Automatic or
            // parsed; otherwise the previous instruction field is kept unchanged.
            if (roundButtonOk.IsEnabled = force.HasValue &&
                (dropDownVelocity.SelectedIndex == 0 || velocity.HasValue) &&
                (dropDownPosition.SelectedIndex == 0 || position.HasValue))
            {
                // A custom velocity of 0 is stored as null, the same as Automatic, and
                // EditInstruction maps both back to index 0.
                instruction = new InstructionGripWorkpieceV5((double)force,
                    position, velocity == 0 ? null : velocity, dropDownDirection.SelectedIndex == 0,
                    toggleBoxGpe.IsChecked);
            }
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Reverses the mappings of OnInputChanged to preselect the controls, and returns true with
        /// result set only if the modal dialog reports true.
        /// </summary>
        public bool EditInstruction(InstructionGripWorkpieceV5 instruction, out ScriptInstruction result)
        {
            result = null;
            this.instruction = instruction;

            dropDownDirection.SelectedIndex = instruction.Outer ? 0 : 1;
            
            if (instruction.Force == double.MinValue)
            {
                dropDownForce.SelectedIndex = 0;
            }
            else if (instruction.Force == double.MaxValue)
            {
                dropDownForce.SelectedIndex = 1;
            }
            else
            {
                dropDownForce.SelectedIndex = 2;
                textEditForce.Text = instruction.Force.ToString();
            }

            // Both null and 0 select Automatic, matching how OnInputChanged stores a zero
            // velocity.
            if (instruction.Velocity == null || instruction.Velocity == 0)
            {
                dropDownVelocity.SelectedIndex = 0;
            }
            else if (instruction.Velocity == double.MinValue)
            {
                dropDownVelocity.SelectedIndex = 1;
            }
            else if (instruction.Velocity == double.MaxValue)
            {
                dropDownVelocity.SelectedIndex = 2;
            }
            else
            {
                dropDownVelocity.SelectedIndex = 3;
                textEditVelocity.Text = instruction.Velocity.ToString();
            }

            if (instruction.Position == null)
            {
                dropDownPosition.SelectedIndex = 0;
            }
            else
            {
                dropDownPosition.SelectedIndex = 1;
                textEditPosition.Text = instruction.Position.ToString();
            }

            toggleBoxGpe.IsChecked = instruction.Gpe;

            // Modal dialog
            if (MainWindow.ExecuteModal(this))
            {
                // If no valid edit happened, this is still the instruction passed in, so the
                // caller gets back the original object.
                result = this.instruction;                
            }

            return result != null;
        }
    }
}
