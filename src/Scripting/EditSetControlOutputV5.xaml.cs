/*
 * Lets the user edit an InstructionSetControlOutputV5 in a modal dialog: a set of BksControlFlags
 * toggles plus a position, velocity and force, each chosen as Minimum, Maximum or a custom number.
 * EditInstruction loads the given instruction into the controls and shows the window. Whenever
 * OnInputChanged runs, it rebuilds the flags and the three values from the controls, stores a
 * fresh instruction in the shared field, and enables Ok only when all three values are known.
 * Minimum and Maximum are encoded as double.MinValue and double.MaxValue, and EditInstruction
 * decodes them back the same way. On confirmation the instance held in the field is handed back to
 * the caller.
 */
using Selvinex;
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Windows;

namespace Melbevex.Scripting
{
    public partial class EditSetControlOutputV5 : Controls.ZoomableWindow
    {
        /// <summary>
        /// Starts as the instruction passed to EditInstruction and is replaced by a new object each
        /// time OnInputChanged finds all three values valid. Whatever it holds when the dialog is
        /// accepted becomes the result, and this class never modifies the instance that was passed
        /// in.
        /// </summary>
        private InstructionSetControlOutputV5 instruction;

        /// <summary>
        /// Labels every toggle with the localized name of its flag and fills the three dropdowns.
        /// The owner and zoom ratio are read from MainWindow.Current, so that must be set before
        /// the dialog is constructed.
        /// </summary>
        public EditSetControlOutputV5(string title)
        {
            InitializeComponent();
            this.Owner = MainWindow.Current;
            this.ZoomRatio = MainWindow.Current.ZoomRatio;
            this.Title = title;
            this.textBlockFastStopHint.ToolTip = Localizer.GetString(("This switch has inverted meaning", "Dieser Schalter hat invertierte Bedeutung"));
            this.textBlockFastStop.Text = Localizer.GetString(BksControlFlags.FastStop);
            this.textBlockStop.Text = Localizer.GetString(BksControlFlags.Stop);
            this.textBlockAck.Text = Localizer.GetString(BksControlFlags.Ack);
            this.textBlockPrepShutdown.Text = Localizer.GetString(BksControlFlags.PrepShutdown);
            this.textBlockSoftreset.Text = Localizer.GetString(BksControlFlags.Softreset);
            this.textBlockReleaseBrk.Text = Localizer.GetString(BksControlFlags.ReleaseBrk);
            this.textBlockGripDir.Text = Localizer.GetString(BksControlFlags.GripDir);
            this.textBlockRptCmdTgl.Text = Localizer.GetString(BksControlFlags.RptCmdTgl);
            this.textBlockPosAbsolute.Text = Localizer.GetString(BksControlFlags.PosAbsolute);
            this.textBlockPosRelative.Text = Localizer.GetString(BksControlFlags.PosRelative);
            this.textBlockJogNegative.Text = Localizer.GetString(BksControlFlags.JogNegative);
            this.textBlockJogPositive.Text = Localizer.GetString(BksControlFlags.JogPositive);
            this.textBlockGrpWp.Text = Localizer.GetString(BksControlFlags.GrpWp);
            this.textBlockReleaseWp.Text = Localizer.GetString(BksControlFlags.ReleaseWp);
            this.textBlockGrpWpAtPos.Text = Localizer.GetString(BksControlFlags.GrpWpAtPos);
            this.textBlockBrakeTest.Text = Localizer.GetString(BksControlFlags.BrakeTest);
            this.textBlockActivateGpe.Text = Localizer.GetString(BksControlFlags.ActivateGpe);

            this.textBlockPosition.Text = Localizer.GetString(("Desired position [mm]", "Soll-Position [mm]"));
            // The order added here fixes the index mapping that OnInputChanged and EditInstruction
            // depend on: 0 is Minimum, 1 is Maximum and 2 is Custom. Velocity and force below use
            // the same order.
            this.dropDownPosition.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
            this.dropDownPosition.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
            this.dropDownPosition.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));

            this.textBlockVelocity.Text = Localizer.GetString(("Desired velocity [mm/s]", "Soll-Geschwindigkeit [mm/s]"));
            this.dropDownVelocity.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
            this.dropDownVelocity.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
            this.dropDownVelocity.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));

            this.textBlockForce.Text = Localizer.GetString(("Desired force [%]", "Soll-Kraft [%]"));
            this.dropDownForce.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
            this.dropDownForce.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
            this.dropDownForce.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));

            this.textEditPosition.HintEmpty = this.textEditVelocity.HintEmpty = this.textEditForce.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
            this.roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
            this.roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
        }

        /// <summary>
        /// Recomputes the whole instruction from scratch rather than patching the changed value, so
        /// the result matches the current state of every control. A dropdown sender first resets
        /// its own text field, and only then are the values read.
        /// </summary>
        private void OnInputChanged(object sender, EventArgs e)
        {
            BksControlFlags flags = BksControlFlags.None;
            // IsChecked is a nullable bool, so comparing it to true treats an indeterminate toggle
            // as off. The literal 0 converts to the enum and adds no bit.
            flags |= this.toggleBoxFastStop.IsChecked == true ? BksControlFlags.FastStop : 0;
            flags |= this.toggleBoxStop.IsChecked == true ? BksControlFlags.Stop : 0;
            flags |= this.toggleBoxAck.IsChecked == true ? BksControlFlags.Ack : 0;
            flags |= this.toggleBoxPrepShutdown.IsChecked == true ? BksControlFlags.PrepShutdown : 0;
            flags |= this.toggleBoxSoftreset.IsChecked == true ? BksControlFlags.Softreset : 0;
            flags |= this.toggleBoxReleaseBrk.IsChecked == true ? BksControlFlags.ReleaseBrk : 0;
            flags |= this.toggleBoxGripDir.IsChecked == true ? BksControlFlags.GripDir : 0;
            flags |= this.toggleBoxRptCmdTgl.IsChecked == true ? BksControlFlags.RptCmdTgl : 0;
            flags |= this.toggleBoxPosAbsolute.IsChecked == true ? BksControlFlags.PosAbsolute : 0;
            flags |= this.toggleBoxPosRelative.IsChecked == true ? BksControlFlags.PosRelative : 0;
            flags |= this.toggleBoxJogNegative.IsChecked == true ? BksControlFlags.JogNegative : 0;
            flags |= this.toggleBoxJogPositive.IsChecked == true ? BksControlFlags.JogPositive : 0;
            flags |= this.toggleBoxGrpWp.IsChecked == true ? BksControlFlags.GrpWp : 0;
            flags |= this.toggleBoxReleaseWp.IsChecked == true ? BksControlFlags.ReleaseWp : 0;
            flags |= this.toggleBoxGrpWpAtPos.IsChecked == true ? BksControlFlags.GrpWpAtPos : 0;
            flags |= this.toggleBoxBrakeTest.IsChecked == true ? BksControlFlags.BrakeTest : 0;
            flags |= this.toggleBoxActivateGpe.IsChecked == true ? BksControlFlags.ActivateGpe : 0;

            if (sender == this.dropDownPosition)
            {
                // Selecting Custom (index 2) enables the field and seeds it with 0. Minimum or
                // Maximum disables it and shows the localized auto text, which the code below
                // never parses because those indices take the sentinel branch. Because the reset
                // happens before reading, the value parsed below reflects the new selection:
                // switching to Custom yields position 0.
                this.textEditPosition.Text = (this.textEditPosition.IsEnabled = this.dropDownPosition.SelectedIndex > 1) ? 0.ToString() : Localizer.GetString(("auto", "auto"));
            }
            else if (sender == this.dropDownVelocity)
            {
                this.textEditVelocity.Text = (this.textEditVelocity.IsEnabled = this.dropDownVelocity.SelectedIndex > 1) ? 0.ToString() : Localizer.GetString(("auto", "auto"));
            }
            else if (sender == this.dropDownForce)
            {
                this.textEditForce.Text = (this.textEditForce.IsEnabled = this.dropDownForce.SelectedIndex > 1) ? 0.ToString() : Localizer.GetString(("auto", "auto"));
            }

            // null means there is no usable value yet. Index 0 maps to double.MinValue and index 1
            // to double.MaxValue as sentinels. Any other index, including -1 when nothing is
            // selected, falls through to parsing the text.
            double? position = null;
            if (this.dropDownPosition.SelectedIndex == 0)
            {
                position = double.MinValue;
            }
            else if (this.dropDownPosition.SelectedIndex == 1)
            {
                position = double.MaxValue;
            }
            else
            {
                // TryParse uses the current culture, the same culture that ToString uses in
                // EditInstruction, so a loaded value parses back. Text that doesn't parse, such as
                // an empty field, leaves position null.
                if (double.TryParse(this.textEditPosition.Text, out double p))
                {
                    position = Utils.RoundDouble(p, 6);
                }
            }

            // Velocity follows the same mapping as position: index 0 becomes double.MinValue,
            // index 1 becomes double.MaxValue, and anything else is parsed from its text field.
            double? velocity = null;
            if (this.dropDownVelocity.SelectedIndex == 0)
            {
                velocity = double.MinValue;
            }
            else if (this.dropDownVelocity.SelectedIndex == 1)
            {
                velocity = double.MaxValue;
            }
            else
            {
                if (double.TryParse(this.textEditVelocity.Text, out double v))
                {
                    velocity = Utils.RoundDouble(v, 6);
                }
            }

            // Force uses the same sentinel mapping and text parsing as position and velocity.
            double? force = null;
            if (this.dropDownForce.SelectedIndex == 0)
            {
                force = double.MinValue;
            }
            else if (this.dropDownForce.SelectedIndex == 1)
            {
                force = double.MaxValue;
            }
            else
            {
                if (double.TryParse(this.textEditForce.Text, out double f))
                {
                    force = Utils.RoundDouble(f, 6);
                }
            }

            // This assignment both sets Ok's state and gates the rebuild. If any value is null, Ok
            // is disabled and the field keeps its previous instruction, so an invalid edit can't
            // be confirmed. For example, clearing the custom velocity text leaves velocity null
            // and disables Ok until a number is entered again.
            if (this.roundButtonOk.IsEnabled = (position.HasValue && velocity.HasValue && force.HasValue))
            {
                instruction = new InstructionSetControlOutputV5(flags, position.Value, velocity.Value, force.Value);
            }
        }

        /// <summary>
        /// Setting DialogResult to true closes a modally shown WPF window with an accepted outcome,
        /// which EditInstruction reads through MainWindow.ExecuteModal.
        /// </summary>
        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Returns true with result set to the edited instruction when the dialog is accepted,
        /// otherwise false with result null. If the dialog is accepted without OnInputChanged
        /// having built a new instance, result is the same object that was passed in.
        /// </summary>
        public bool EditInstruction(InstructionSetControlOutputV5 instruction, out ScriptInstruction result)
        {
            result = null;

            this.instruction = instruction;
            // Each toggle is set from the matching flag of the stored instruction, the inverse of
            // the OR chain in OnInputChanged.
            this.toggleBoxFastStop.IsChecked = instruction.Flags.HasFlag(BksControlFlags.FastStop);
            this.toggleBoxStop.IsChecked = instruction.Flags.HasFlag(BksControlFlags.Stop);
            this.toggleBoxAck.IsChecked = instruction.Flags.HasFlag(BksControlFlags.Ack);
            this.toggleBoxPrepShutdown.IsChecked = instruction.Flags.HasFlag(BksControlFlags.PrepShutdown);
            this.toggleBoxSoftreset.IsChecked = instruction.Flags.HasFlag(BksControlFlags.Softreset);
            this.toggleBoxReleaseBrk.IsChecked = instruction.Flags.HasFlag(BksControlFlags.ReleaseBrk);
            this.toggleBoxGripDir.IsChecked = instruction.Flags.HasFlag(BksControlFlags.GripDir);
            this.toggleBoxRptCmdTgl.IsChecked = instruction.Flags.HasFlag(BksControlFlags.RptCmdTgl);
            this.toggleBoxPosAbsolute.IsChecked = instruction.Flags.HasFlag(BksControlFlags.PosAbsolute);
            this.toggleBoxPosRelative.IsChecked = instruction.Flags.HasFlag(BksControlFlags.PosRelative);
            this.toggleBoxJogNegative.IsChecked = instruction.Flags.HasFlag(BksControlFlags.JogNegative);
            this.toggleBoxJogPositive.IsChecked = instruction.Flags.HasFlag(BksControlFlags.JogPositive);
            this.toggleBoxGrpWp.IsChecked = instruction.Flags.HasFlag(BksControlFlags.GrpWp);
            this.toggleBoxReleaseWp.IsChecked = instruction.Flags.HasFlag(BksControlFlags.ReleaseWp);
            this.toggleBoxGrpWpAtPos.IsChecked = instruction.Flags.HasFlag(BksControlFlags.GrpWpAtPos);
            this.toggleBoxBrakeTest.IsChecked = instruction.Flags.HasFlag(BksControlFlags.BrakeTest);
            this.toggleBoxActivateGpe.IsChecked = instruction.Flags.HasFlag(BksControlFlags.ActivateGpe);
            // Exact comparison with the sentinels reverses the mapping in OnInputChanged. A custom
            // value that equals double.MinValue or double.MaxValue therefore reopens as Minimum or
            // Maximum.
            if (instruction.Position == double.MinValue)
            {
                this.dropDownPosition.SelectedIndex = 0;
            }
            else if (instruction.Position == double.MaxValue)
            {
                this.dropDownPosition.SelectedIndex = 1;
            }
            else
            {
                // The selection is set before the text. If this selection change reaches
                // OnInputChanged, that handler writes 0 into the field, and the loaded value
                // assigned next replaces it.
                this.dropDownPosition.SelectedIndex = 2;
                this.textEditPosition.Text = instruction.Position.ToString();
            }

            if (instruction.Velocity == double.MinValue)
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

            // Blocks until the window closes. Only an accepted outcome copies the field, which by
            // then holds either the last valid instruction built by OnInputChanged or the original
            // one.
            if (MainWindow.ExecuteModal(this))
            {
                result = this.instruction;
            }

            return result != null;
        }
    }
}
