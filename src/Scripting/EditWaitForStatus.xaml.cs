/*
 * Lets the user build a wait-for-status script instruction from a set of status flags, an exact or
 * inclusive comparison, and a timeout in milliseconds. The constructor labels each flag toggle and
 * hides the flag rows that the module's firmware major version does not offer. EditInstruction
 * copies an existing instruction into the toggles, drop-down and timeout box, then runs the window
 * modally. OnInputChanged rebuilds the instruction from every control whenever the timeout parses.
 * On OK, EditInstruction returns whichever instruction the field holds at that moment.
 */
using Melbevex.Controls;
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Scripting
{
    /// <summary>
    /// Interaction logic for EditWaitForStatus.xaml
    /// </summary>
    public partial class EditWaitForStatus : ZoomableWindow
    {
        /// <summary>
        /// Holds the original instruction until valid input replaces it; it is the object handed
        /// back when the dialog is confirmed.
        /// </summary>
        private InstructionWaitForStatus instruction = null;

        public EditWaitForStatus(string title, ModuleItem module)
        {
            InitializeComponent();

            Owner = MainWindow.Current;
            ZoomRatio = MainWindow.Current.ZoomRatio;
            Title = title;

            textBlockReadyForOp.Text = Localizer.GetString(BksStatusFlags.ReadyForOp);
            textBlockBrakeReleased.Text = Localizer.GetString(BksStatusFlags.BrakeReleased);
            textBlockSoftlimitReached.Text = Localizer.GetString(BksStatusFlags.SoftlimitReached);
            textBlockCtrlAuthorityFb.Text = Localizer.GetString(BksStatusFlags.CtrlAuthorityFb);
            textBlockReadyForSd.Text = Localizer.GetString(BksStatusFlags.ReadyForSd);
            textBlockCmdSuccess.Text = Localizer.GetString(BksStatusFlags.CmdSuccess);
            textBlockNotFeasible.Text = Localizer.GetString(BksStatusFlags.NotFeasible);
            textBlockWarning.Text = Localizer.GetString(BksStatusFlags.Warning);
            textBlockError.Text = Localizer.GetString(BksStatusFlags.Error);

            // Referenced is shown only for major versions up to 4. The other version-dependent
            // rows appear from a minimum version on, for example version 3 shows WpLost,
            // WpPreGripStarted, WrongWpGripped and CmdRcvdTgl but not GpeActivated.
            this.stackPanelReferenced.Visibility = module.Summary.Version.Major <= 4 ? Visibility.Visible : Visibility.Collapsed;
            textBlockReferenced.Text = Localizer.GetString(BksStatusFlags.Referenced);

            textBlockPosReached.Text = Localizer.GetString(BksStatusFlags.PosReached);
            textBlockWpGripped.Text = Localizer.GetString(BksStatusFlags.WpGripped);
            textBlockNoWpDetected.Text = Localizer.GetString(BksStatusFlags.NoWpDetected);

            // WpLost and WpPreGripStarted rows share the same threshold of major version 2.
            this.stackPanelWpLost.Visibility = module.Summary.Version.Major >= 2 ? Visibility.Visible : Visibility.Collapsed;
            textBlockWpLost.Text = Localizer.GetString(BksStatusFlags.WpLost);

            this.stackPanelWpPreGripStarted.Visibility = module.Summary.Version.Major >= 2 ? Visibility.Visible : Visibility.Collapsed;
            textBlockWpPreGripStarted.Text = Localizer.GetString(BksStatusFlags.WpPreGripStarted);

            // Version 3 adds both WrongWpGripped and CmdRcvdTgl.
            this.stackPanelWrongWpGripped.Visibility = module.Summary.Version.Major >= 3 ? Visibility.Visible : Visibility.Collapsed;
            textBlockWrongWpGripped.Text = Localizer.GetString(BksStatusFlags.WrongWpGripped);

            this.stackPanelCmdRcvdTgl.Visibility = module.Summary.Version.Major >= 3 ? Visibility.Visible : Visibility.Collapsed;
            textBlockCmdRcvdTgl.Text = Localizer.GetString(BksStatusFlags.CmdRcvdTgl);

            // GpeActivated needs major version 5 or newer.
            this.stackPanelGpeActivated.Visibility = module.Summary.Version.Major >= 5 ? Visibility.Visible : Visibility.Collapsed;
            textBlockGpeActivated.Text = Localizer.GetString(BksStatusFlags.GpeActivated);

            textBlockComparison.Text = Localizer.GetString(("Status comparison", "Status Vergleich"));
            // The order of these two items matters: index 0 means an exact match and index 1 an
            // inclusive one, as read back in OnInputChanged.
            dropDownComparison.Items.Add(Localizer.GetString(("Exact", "Exakt")));
            dropDownComparison.Items.Add(Localizer.GetString(("Inclusive", "Inklusiv")));

            textBlockTimeout.Text = Localizer.GetString(("Timeout [ms]", "Timeout [ms]"));
            textEditTimeout.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));

            roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
            roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
        }

        private void OnInputChanged(object sender, EventArgs e)
        {
            // Every toggle is combined, including those in collapsed rows, so a hidden flag still
            // counts if it was checked when the instruction was loaded. Example: checking
            // ReadyForOp and Error gives ReadyForOp | Error.
            BksStatusFlags statusFlags = BksStatusFlags.None;
            statusFlags |= (this.toggleBoxReadyForOp.IsChecked ? BksStatusFlags.ReadyForOp : 0);
            statusFlags |= (this.toggleBoxBrakeReleased.IsChecked ? BksStatusFlags.BrakeReleased : 0);
            statusFlags |= (this.toggleBoxSoftlimitReached.IsChecked ? BksStatusFlags.SoftlimitReached : 0);
            statusFlags |= (this.toggleBoxCtrlAuthorityFb.IsChecked ? BksStatusFlags.CtrlAuthorityFb : 0);
            statusFlags |= (this.toggleBoxReadyForSd.IsChecked ? BksStatusFlags.ReadyForSd : 0);
            statusFlags |= (this.toggleBoxCmdSuccess.IsChecked ? BksStatusFlags.CmdSuccess : 0);
            statusFlags |= (this.toggleBoxNotFeasible.IsChecked ? BksStatusFlags.NotFeasible : 0);
            statusFlags |= (this.toggleBoxWarning.IsChecked ? BksStatusFlags.Warning : 0);
            statusFlags |= (this.toggleBoxError.IsChecked ? BksStatusFlags.Error : 0);
            statusFlags |= (this.toggleBoxReferenced.IsChecked ? BksStatusFlags.Referenced : 0);
            statusFlags |= (this.toggleBoxPosReached.IsChecked ? BksStatusFlags.PosReached : 0);
            statusFlags |= (this.toggleBoxWpGripped.IsChecked ? BksStatusFlags.WpGripped : 0);
            statusFlags |= (this.toggleBoxNoWpDetected.IsChecked ? BksStatusFlags.NoWpDetected : 0);
            statusFlags |= (this.toggleBoxWpLost.IsChecked ? BksStatusFlags.WpLost : 0);
            statusFlags |= (this.toggleBoxWpPreGripStarted.IsChecked ? BksStatusFlags.WpPreGripStarted : 0);
            statusFlags |= (this.toggleBoxWrongWpGripped.IsChecked ? BksStatusFlags.WrongWpGripped : 0);
            statusFlags |= (this.toggleBoxCmdRcvdTgl.IsChecked ? BksStatusFlags.CmdRcvdTgl : 0);
            statusFlags |= (this.toggleBoxGpeActivated.IsChecked ? BksStatusFlags.GpeActivated : 0);

            // OK is enabled only while the timeout parses as an unsigned 32-bit integer. Empty
            // text, a minus sign or a value above UInt32.MaxValue all disable it and keep the
            // previous instruction.
            if ((roundButtonOk.IsEnabled = UInt32.TryParse(this.textEditTimeout.Text, out UInt32 u32timeout)))
            {
                // A drop-down with no selection has index -1 and therefore counts as inclusive.
                instruction = new InstructionWaitForStatus(statusFlags,
                                                           this.dropDownComparison.SelectedIndex == 0,
                                                           u32timeout);
            }
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            // Only the OK button needs to set a result here; confirming closes the modal window
            // with a true result.
            this.DialogResult = true;
        }

        /// <summary>
        /// Loads the given instruction into the controls and returns true with the edited
        /// instruction in result only if the dialog was confirmed; otherwise result stays null.
        /// </summary>
        public bool EditInstruction(InstructionWaitForStatus instruction, out ScriptInstruction result)
        {
            result = null;
            this.instruction = instruction;

            // status flags
            toggleBoxReadyForOp.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.ReadyForOp);
            // Each toggle is set through HasFlag, so a flag combination is spread back across the
            // individual toggles, the reverse of the OR in OnInputChanged.
            toggleBoxBrakeReleased.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.BrakeReleased);
            toggleBoxSoftlimitReached.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.SoftlimitReached);
            toggleBoxCtrlAuthorityFb.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.CtrlAuthorityFb);
            toggleBoxReadyForSd.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.ReadyForSd);
            toggleBoxCmdSuccess.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.CmdSuccess);
            toggleBoxNotFeasible.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.NotFeasible);
            toggleBoxWarning.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.Warning);
            toggleBoxError.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.Error);
            toggleBoxReferenced.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.Referenced);
            toggleBoxPosReached.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.PosReached);
            toggleBoxWpGripped.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.WpGripped);
            toggleBoxNoWpDetected.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.NoWpDetected);
            toggleBoxWpLost.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.WpLost);
            toggleBoxWpPreGripStarted.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.WpPreGripStarted);
            toggleBoxWrongWpGripped.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.WrongWpGripped);
            toggleBoxCmdRcvdTgl.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.CmdRcvdTgl);
            toggleBoxGpeActivated.IsChecked = instruction.Flags.HasFlag(BksStatusFlags.GpeActivated);

            // status comparison
            dropDownComparison.SelectedIndex = instruction.Exact ? 0 : 1;

            // timeout
            textEditTimeout.Text = instruction.Timeout.ToString();

            // If OK is pressed without any change to the inputs, the field still refers to the
            // instruction passed in, and that same object is returned.
            if (MainWindow.ExecuteModal(this))
            {
                result = this.instruction;
            }
            return (result != null);
        }
    }
}
