/*
 * Edits one set-control-output script instruction: sixteen control flags as toggle boxes, and
 * position, velocity and force, each chosen as Minimum, Maximum or a custom number.
 * EditInstruction loads an existing instruction into the controls and shows the dialog modally.
 * OnInputChanged rebuilds the instruction from all controls and enables OK only when all three
 * values are valid. Minimum and Maximum are stored as double.MinValue and double.MaxValue, and
 * EditInstruction maps those exact values back to dropdown indices 0 and 1. The instruction field
 * is shared state: it starts as the input and ends as whatever EditInstruction returns on OK.
 */
using Melbevex.Controls;
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Windows;

namespace Melbevex.Scripting
{
    /// <summary>
    /// Dialog for editing/creating script instructions <see cref="InstructionSetControlOutput"/>
    /// </summary>
    public partial class EditSetControlOutput : ZoomableWindow
    {
        /// <summary>
        /// Holds the instruction returned on OK. EditInstruction sets it to the passed instruction,
        /// and OnInputChanged replaces it with a new instance each time all three values are valid,
        /// so with no valid change the original object is returned.
        /// </summary>
        private InstructionSetControlOutput instruction;

        /// <summary>
        /// Ctor.
        /// </summary>
        public EditSetControlOutput(string title)
            : base()
        {
            // Must run before anything below, because it creates the named controls that the rest
            // of the constructor fills in.
            InitializeComponent();

            // Dialog setup
            this.Owner = MainWindow.Current;
            // Reads MainWindow.Current, so a main window must exist before this dialog is built;
            // copying its zoom keeps the dialog at the same scale.
            this.ZoomRatio = MainWindow.Current.ZoomRatio;
            this.Title = title;

            // Flags
            textBlockFastStopHint.ToolTip = Localizer.GetString(("This switch has inverted meaning", "Dieser Schalter hat invertierte Bedeutung"));
            // Flag labels come from the enum values themselves through the Localizer, so each
            // label matches the bit its toggle sets in OnInputChanged.
            textBlockFastStop.Text = Localizer.GetString(BksControlFlags.FastStop);
            textBlockStop.Text = Localizer.GetString(BksControlFlags.Stop);
            textBlockAck.Text = Localizer.GetString(BksControlFlags.Ack);
            textBlockPrepShutdown.Text = Localizer.GetString(BksControlFlags.PrepShutdown);
            textBlockSoftreset.Text = Localizer.GetString(BksControlFlags.Softreset);
            textBlockReleaseBrk.Text = Localizer.GetString(BksControlFlags.ReleaseBrk);
            textBlockGripDir.Text = Localizer.GetString(BksControlFlags.GripDir);
            textBlockRptCmdTgl.Text = Localizer.GetString(BksControlFlags.RptCmdTgl);            
            textBlockRef.Text = Localizer.GetString(BksControlFlags.Ref);
            textBlockPosAbsolute.Text = Localizer.GetString(BksControlFlags.PosAbsolute);
            textBlockPosRelative.Text = Localizer.GetString(BksControlFlags.PosRelative);
            textBlockJogNegative.Text = Localizer.GetString(BksControlFlags.JogNegative);
            textBlockJogPositive.Text = Localizer.GetString(BksControlFlags.JogPositive);
            textBlockGrpWp.Text = Localizer.GetString(BksControlFlags.GrpWp);
            textBlockReleaseWp.Text = Localizer.GetString(BksControlFlags.ReleaseWp);
            textBlockGrpWpAtPos.Text = Localizer.GetString(BksControlFlags.GrpWpAtPos);
            
            // Position
            textBlockPosition.Text = Localizer.GetString(("Desired position [mm]", "Soll-Position [mm]"));
            // Item order is a contract: index 0 is Minimum, 1 is Maximum and 2 is Custom, as both
            // OnInputChanged and EditInstruction test these indices directly.
            dropDownPosition.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
            dropDownPosition.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
            dropDownPosition.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));

            // Velocity
            textBlockVelocity.Text = Localizer.GetString(("Desired velocity [mm/s]", "Soll-Geschwindigkeit [mm/s]"));
            dropDownVelocity.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
            dropDownVelocity.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
            dropDownVelocity.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));

            // Force
            textBlockForce.Text = Localizer.GetString(("Desired force [N]", "Soll-Kraft [N]"));
            dropDownForce.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
            dropDownForce.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
            dropDownForce.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));

            // A chained assignment that gives the same empty-input hint to all three edit boxes.
            textEditPosition.HintEmpty =
            textEditVelocity.HintEmpty = 
            textEditForce.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));

            roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
            roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
        }

        /// <summary>
        /// Rebuilds the full instruction from every control on each call instead of patching the
        /// changed field, so the sender only matters for the dropdown branch below.
        /// </summary>
        private void OnInputChanged(object sender, EventArgs e)
        {
            var flags = BksControlFlags.None;
            // Each checked toggle ORs in its bit, and an unchecked one adds 0, which converts
            // implicitly to the enum; with all boxes off the result stays BksControlFlags.None.
            flags |= toggleBoxFastStop.IsChecked ? BksControlFlags.FastStop : 0;
            flags |= toggleBoxStop.IsChecked ? BksControlFlags.Stop : 0;
            flags |= toggleBoxAck.IsChecked ? BksControlFlags.Ack : 0;
            flags |= toggleBoxPrepShutdown.IsChecked ? BksControlFlags.PrepShutdown : 0;
            flags |= toggleBoxSoftreset.IsChecked ? BksControlFlags.Softreset : 0;
            flags |= toggleBoxReleaseBrk.IsChecked ? BksControlFlags.ReleaseBrk : 0;
            flags |= toggleBoxGripDir.IsChecked ? BksControlFlags.GripDir : 0;
            flags |= toggleBoxRptCmdTgl.IsChecked ? BksControlFlags.RptCmdTgl : 0;
            flags |= toggleBoxRef.IsChecked ? BksControlFlags.Ref : 0;
            flags |= toggleBoxPosAbsolute.IsChecked ? BksControlFlags.PosAbsolute : 0;
            flags |= toggleBoxPosRelative.IsChecked ? BksControlFlags.PosRelative : 0;
            flags |= toggleBoxJogNegative.IsChecked ? BksControlFlags.JogNegative : 0;
            flags |= toggleBoxJogPositive.IsChecked ? BksControlFlags.JogPositive : 0;
            flags |= toggleBoxGrpWp.IsChecked ? BksControlFlags.GrpWp : 0;
            flags |= toggleBoxReleaseWp.IsChecked ? BksControlFlags.ReleaseWp : 0;
            flags |= toggleBoxGrpWpAtPos.IsChecked ? BksControlFlags.GrpWpAtPos : 0;
            
            // This runs only when a dropdown itself raised the event. EditInstruction sets the
            // index before writing the custom text, so if the index change raises this handler,
            // its reset does not overwrite the loaded value.
            if (sender == dropDownPosition)
            {
                // The assignment inside the condition both enables the box and picks the text.
                // Choosing Custom (index 2) shows "0", which then parses to 0 below. Minimum,
                // Maximum or no selection (-1) disables the box and shows the localized "auto".
                textEditPosition.Text = (textEditPosition.IsEnabled = dropDownPosition.SelectedIndex > 1) ? 0.ToString() : Localizer.GetString(("auto", "auto"));
            }
            else if (sender == dropDownVelocity)
            {
                textEditVelocity.Text = (textEditVelocity.IsEnabled = dropDownVelocity.SelectedIndex > 1) ? 0.ToString() : Localizer.GetString(("auto", "auto"));
            }
            else if (sender == dropDownForce)
            {
                textEditForce.Text = (textEditForce.IsEnabled = dropDownForce.SelectedIndex > 1) ? 0.ToString() : Localizer.GetString(("auto", "auto"));
            }

            // Position
            double? posVal = null;
            // Indices 0 and 1 map to the sentinel extremes. Any other index falls through to
            // parsing the text box, where "auto", empty or non-numeric text leaves the value null.
            if (dropDownPosition.SelectedIndex == 0)
            {
                posVal = double.MinValue;
            }
            else if (dropDownPosition.SelectedIndex == 1)
            {
                posVal = double.MaxValue;
            }
            else if (double.TryParse(textEditPosition.Text, out double tmpPosVal))
            {
                // double.TryParse here uses the current culture, the same culture that ToString
                // uses when EditInstruction fills the box, so displayed values parse back
                // consistently.
                posVal = Utils.RoundDouble(tmpPosVal, 6);
            }
            
            // Velocity
            double? velVal = null;
            // Same mapping as for position: sentinels for indices 0 and 1, otherwise the parsed
            // and rounded text, or null.
            if (dropDownVelocity.SelectedIndex == 0)
            {
                velVal = double.MinValue;
            }
            else if (dropDownVelocity.SelectedIndex == 1)
            {
                velVal = double.MaxValue;
            }
            else if (double.TryParse(textEditVelocity.Text, out double tmpVelVal))
            {
                velVal = Utils.RoundDouble(tmpVelVal, 6);
            }

            // Force
            double? forceVal = null;
            // Same mapping again for force; a null here alone is enough to keep OK disabled.
            if (dropDownForce.SelectedIndex == 0)
            {
                forceVal = double.MinValue;
            }
            else if (dropDownForce.SelectedIndex == 1)
            {
                forceVal = double.MaxValue;
            }
            else if (double.TryParse(textEditForce.Text, out double tmpForceVal))
            {
                forceVal = Utils.RoundDouble(tmpForceVal, 6);
            }

            // Assemble
            roundButtonOk.IsEnabled = posVal.HasValue && velVal.HasValue && forceVal.HasValue;
            // The field is replaced only when all three values exist. After an invalid edit it
            // keeps the last valid instruction, but OK stays disabled until the input is valid
            // again.
            if (roundButtonOk.IsEnabled)
            {
                instruction = new InstructionSetControlOutput(flags, posVal.Value, velVal.Value, forceVal.Value);
            }
        }

        /// <summary>
        /// Setting DialogResult to true closes a window shown as a dialog and marks it as accepted.
        /// </summary>
        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Edit an existing instruction.
        /// </summary>
        /// <param name="instruction">Instruction to edit</param>
        /// <param name="result">Output argument. Contains value if return is <see langword="true"/>, <see langword="null"/> otherwise</param>
        /// <returns>
        /// returns <see langword="true"/> if the dialog was closed with OK
        /// returns <see langword="false"/> if the dialog was aborted
        /// </returns>
        public bool EditInstruction(InstructionSetControlOutput instruction, out ScriptInstruction result)
        {
            // Assigned first so that the out parameter is set on every path and a false return
            // always comes with null.
            result = null;
            this.instruction = instruction;

            // Flags  
            toggleBoxFastStop.IsChecked = instruction.Flags.HasFlag(BksControlFlags.FastStop);
            toggleBoxStop.IsChecked = instruction.Flags.HasFlag(BksControlFlags.Stop);
            toggleBoxAck.IsChecked = instruction.Flags.HasFlag(BksControlFlags.Ack);
            toggleBoxPrepShutdown.IsChecked = instruction.Flags.HasFlag(BksControlFlags.PrepShutdown);
            toggleBoxSoftreset.IsChecked = instruction.Flags.HasFlag(BksControlFlags.Softreset);
            toggleBoxReleaseBrk.IsChecked = instruction.Flags.HasFlag(BksControlFlags.ReleaseBrk);
            toggleBoxGripDir.IsChecked = instruction.Flags.HasFlag(BksControlFlags.GripDir);
            toggleBoxRptCmdTgl.IsChecked = instruction.Flags.HasFlag(BksControlFlags.RptCmdTgl);
            toggleBoxRef.IsChecked = instruction.Flags.HasFlag(BksControlFlags.Ref);
            toggleBoxPosAbsolute.IsChecked = instruction.Flags.HasFlag(BksControlFlags.PosAbsolute);
            toggleBoxPosRelative.IsChecked = instruction.Flags.HasFlag(BksControlFlags.PosRelative);
            toggleBoxJogNegative.IsChecked = instruction.Flags.HasFlag(BksControlFlags.JogNegative);
            toggleBoxJogPositive.IsChecked = instruction.Flags.HasFlag(BksControlFlags.JogPositive);
            toggleBoxGrpWp.IsChecked = instruction.Flags.HasFlag(BksControlFlags.GrpWp);
            toggleBoxReleaseWp.IsChecked = instruction.Flags.HasFlag(BksControlFlags.ReleaseWp);
            toggleBoxGrpWpAtPos.IsChecked = instruction.Flags.HasFlag(BksControlFlags.GrpWpAtPos);

            // Position
            if (instruction.Position == double.MinValue)
            {
                // Exact equality works because the sentinels are stored unchanged. A value that is
                // merely very large, but not double.MaxValue, still shows as Custom.
                dropDownPosition.SelectedIndex = 0;
            }
            else if (instruction.Position == double.MaxValue)
            {
                dropDownPosition.SelectedIndex = 1;
            }
            else
            {
                dropDownPosition.SelectedIndex = 2;
                // Written after the index change, so it is the final text even if selecting Custom
                // reset the box to "0".
                textEditPosition.Text = instruction.Position.ToString();
            }

            // Velocity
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
                // Same order for velocity: select Custom first, then show the stored number.
                textEditVelocity.Text = instruction.Velocity.ToString();
            }

            // Force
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
                // Same order for force: select Custom first, then show the stored number.
                textEditForce.Text = instruction.Force.ToString();
            }

            // Shows the dialog modally. On acceptance the field holds either the original
            // instruction or the last one rebuilt from valid input.
            if (MainWindow.ExecuteModal(this))
            {
                // The field is returned, not the parameter, so the caller gets the rebuilt
                // instance whenever any valid change was made.
                result = this.instruction;
            }
            // True only when the dialog was accepted and result was set; on cancel result is still
            // null from the first assignment.
            return result != null;
        }
    }
}
