/*
 * Edits a grip-workpiece instruction: grip direction, grip force, pre-positioning velocity and
 * expected workpiece position. Minimum and Maximum for force and velocity are stored as
 * double.MinValue and double.MaxValue, and Custom as the typed number. An Automatic position is
 * stored as a null position with a null velocity. EditInstruction maps an instruction onto the
 * drop-downs and text fields and runs the window modally. OnInputChanged keeps the fields enabled
 * to match the choices, rebuilds the instruction field from valid input and switches OK on or off.
 */
namespace Melbevex.Scripting
{
    using Melbevex.Controls;
    using Selvinex.Common;
    using System;
    using System.Windows;

    public partial class EditGripWorkpiece : ZoomableWindow
    {
        private InstructionGripWorkpiece instruction;

        public EditGripWorkpiece(string title)
        {
            this.InitializeComponent();
            this.Owner = MainWindow.Current;
            this.ZoomRatio = MainWindow.Current.ZoomRatio;
            this.Title = title;
            this.textBlockDirection.Text = Localizer.GetString(("Grip direction", "Greifrichtung"));
            this.dropDownDirection.Items.Add(Localizer.GetString(("Outer gripping", "Außen Greifen")));
            this.dropDownDirection.Items.Add(Localizer.GetString(("Inner gripping", "Innen Greifen")));
            this.textBlockForce.Text = Localizer.GetString(("Grip force [N]", "Greifkraft [N]"));
            this.dropDownForce.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
            this.dropDownForce.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
            this.dropDownForce.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));
            this.textBlockVelocity.Text = Localizer.GetString(("Pre-positioning velocity [mm/s]", "Geschwindigkeit Vorpositionierung [mm/s]"));
            this.dropDownVelocity.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
            this.dropDownVelocity.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
            this.dropDownVelocity.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));
            this.textBlockPosition.Text = Localizer.GetString(("Expected workpiece position [mm]", "Erwartete Werkstückposition [mm]"));
            this.dropDownPosition.Items.Add(Localizer.GetString(("Automatic", "Automatisch")));
            this.dropDownPosition.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));
            this.textEditForce.HintEmpty = this.textEditVelocity.HintEmpty = this.textEditPosition.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
            this.roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
            this.roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
        }

        private void OnInputChanged(object sender, EventArgs e)
        {
            if (sender == this.dropDownForce)
            {
                // Only the Custom entry (index 2) makes the force field editable and seeds it with
                // 0. Minimum and Maximum show the localized "auto" text in a disabled field.
                this.textEditForce.Text = (this.textEditForce.IsEnabled = this.dropDownForce.SelectedIndex > 1) ? 0.ToString() : Localizer.GetString(("auto", "auto"));
            }
            else if (sender == this.dropDownVelocity)
            {
                this.textEditVelocity.Text = (this.textEditVelocity.IsEnabled = this.dropDownVelocity.SelectedIndex == 2) ? 0.ToString() : Localizer.GetString(("auto", "auto"));
            }
            else if (sender == this.dropDownPosition)
            {
                // An Automatic position fixes velocity to Custom with 0 and disables the velocity
                // and position inputs. The disabling comes after the index change, so it stays the
                // final state even if that change runs this handler again.
                if (this.dropDownPosition.SelectedIndex == 0)
                {
                    this.dropDownVelocity.SelectedIndex = 2;
                    this.textEditVelocity.Text = 0.ToString();
                    this.textEditPosition.Text = Localizer.GetString(("auto", "auto"));
                    this.dropDownVelocity.IsEnabled = this.textEditVelocity.IsEnabled = this.textEditPosition.IsEnabled = false;
                }
                else
                {
                    this.textEditPosition.Text = 0.ToString();
                    this.dropDownVelocity.IsEnabled = this.textEditPosition.IsEnabled = true;
                    // For a custom position, the velocity text is editable only while velocity is
                    // set to Custom.
                    this.textEditVelocity.IsEnabled = this.dropDownVelocity.SelectedIndex == 2;
                }
            }

            double? force = null;

            // Minimum and Maximum become the sentinels double.MinValue and double.MaxValue, which
            // EditInstruction maps back to those entries. Custom text that does not parse leaves
            // the value null. Velocity below follows the same scheme.
            if (this.dropDownForce.SelectedIndex == 0)
            {
                force = double.MinValue;
            }
            else if (this.dropDownForce.SelectedIndex == 1)
            {
                force = double.MaxValue;
            }
            else if (double.TryParse(this.textEditForce.Text, out double customForce))
            {
                force = customForce;
            }

            double? velocity = null;

            if (this.dropDownVelocity.SelectedIndex == 0)
            {
                velocity = double.MinValue;
            }
            else if (this.dropDownVelocity.SelectedIndex == 1)
            {
                velocity = double.MaxValue;
            }
            else if (double.TryParse(this.textEditVelocity.Text, out double customVelocity))
            {
                velocity = customVelocity;
            }

            double? position = null;

            // A position is read only for the Custom entry, and it is passed through
            // Utils.RoundDouble with 6.
            if (this.dropDownPosition.SelectedIndex == 1 && double.TryParse(this.textEditPosition.Text, out double customPosition))
            {
                position = Utils.RoundDouble(customPosition, 6);
            }

            // Force must be set, while velocity and position are needed only for a custom
            // position. With no position entry selected (index -1), position stays null and OK is
            // disabled.
            if (this.roundButtonOk.IsEnabled = force != null && (this.dropDownPosition.SelectedIndex == 0 || velocity != null) && (this.dropDownPosition.SelectedIndex == 0 || position != null))
            {
                // An Automatic position passes null for both position and velocity. Any direction
                // index other than 0, including none, counts as inner gripping.
                this.instruction = new InstructionGripWorkpiece(force.Value, position, this.dropDownPosition.SelectedIndex == 1 ? velocity : null, this.dropDownDirection.SelectedIndex == 0);
            }
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public bool EditInstruction(InstructionGripWorkpiece instruction, out ScriptInstruction result)
        {
            result = null;
            this.instruction = instruction;
            this.dropDownDirection.SelectedIndex = instruction.Outer ? 0 : 1;

            // Only the exact sentinel values map to Minimum and Maximum. Any other force, for
            // example 150, is shown as Custom with "150".
            if (instruction.Force == double.MinValue)
            {
                this.dropDownForce.SelectedIndex = 0;
            }
            else if (instruction.Force == double.MaxValue)
            {
                this.dropDownForce.SelectedIndex = 1;
            }
            else
            {
                this.dropDownForce.SelectedIndex = 2;
                this.textEditForce.Text = instruction.Force.ToString();
            }

            if (instruction.Position == null)
            {
                // A null position is shown as Automatic, whatever velocity the instruction holds.
                this.dropDownVelocity.SelectedIndex = 2;
                this.dropDownPosition.SelectedIndex = 0;
            }
            else
            {
                // A stored position without a velocity is shown as Custom velocity 0, so any
                // rebuild from these fields then passes 0 as the velocity.
                if (instruction.Velocity == null)
                {
                    this.dropDownVelocity.SelectedIndex = 2;
                    this.textEditVelocity.Text = 0.ToString();
                }
                else if (instruction.Velocity == double.MinValue)
                {
                    this.dropDownVelocity.SelectedIndex = 0;
                }
                else if (instruction.Velocity == double.MaxValue)
                {
                    this.dropDownVelocity.SelectedIndex = 1;
                }
                else
                {
                    this.dropDownVelocity.SelectedIndex = 2;
                    this.textEditVelocity.Text = instruction.Velocity.ToString();
                }

                // Velocity is selected before the position entry because the custom-position
                // handling enables the velocity field according to the velocity index. The
                // position text is written after the index, so if the index change runs the input
                // handler, the stored value replaces the seeded 0.
                this.dropDownPosition.SelectedIndex = 1;
                this.textEditPosition.Text = instruction.Position.ToString();
            }

            if (MainWindow.ExecuteModal(this))
            {
                // This is either the instruction passed in or the last one built from valid input.
                result = this.instruction;
            }

            return result != null;
        }
    }
}
