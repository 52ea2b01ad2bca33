/*
 * Command panel for one gripper module, with fast stop, acknowledge, reference and stop buttons
 * plus a GPE toggle. OnModuleChange derives two flags from the module summary (legacy firmware at
 * major version 4 or below, and an EGU/EGK type) before refreshing texts, the reference button's
 * visibility and the toggle. The button handlers enqueue control-word or command tasks for the
 * item of the enclosing TargetOperation, and the checked toggle adds ActivateGpe to the reference
 * and stop requests.
 */
using System.Windows;
using System.Windows.Controls;

using Selvinex.Common;
using Selvinex.BKS;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaction logic for GeneralCommands.xaml
    /// </summary>
    public partial class GeneralCommands : UserControl, ILocalizable, IModuleItemControl
    {
        /// <summary>
        /// True when the module's major version is 4 or lower, in which case referencing is sent as
        /// control flags rather than as a command.
        /// </summary>
        private bool legacy;

        /// <summary>
        /// True when the module type counts as EGU or EGK.
        /// </summary>
        private bool eguegk;


        /// <summary>
        /// Gives ActivateGpe when the toggle is checked and None otherwise, so it can be OR-ed into
        /// a flag set without changing it.
        /// </summary>
        public BksControlFlags Gpe => toggleBoxGpe.IsChecked ? BksControlFlags.ActivateGpe : BksControlFlags.None;


        public GeneralCommands()
        {
            InitializeComponent();
            // Subscribes this control so that OnCultureChange runs when the culture changes.
            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            // Each tuple supplies an English and a German text for the localizer to choose from.
            roundButtonFastStop.Caption = Localizer.GetString(("Fast stop", "Schnellstopp"));
            roundButtonFastStop.ToolTip = Localizer.GetString(("Execute a fast stop", "Schnellstopp ausführen"));

            roundButtonAcknowledge.Caption = Localizer.GetString(("Acknowledge", "Quittieren"));
            roundButtonAcknowledge.ToolTip = Localizer.GetString(("Acknowledge error state", "Fehlerzustand quittieren"));

            roundButtonReference.Caption = Localizer.GetString(("Reference", "Referenzieren"));
            // For EGU/EGK modules the tooltip adds the user-level requirement, which is why
            // OnModuleChange must set eguegk before calling this method.
            roundButtonReference.ToolTip = Localizer.GetString(eguegk ? ("Reference module\nRequirement: user at least SERVICE", "Modul referenzieren\nVoraussetzung: Nutzer ab SERVICE") : ("Reference module", "Modul referenzieren"));

            roundButtonStop.Caption = Localizer.GetString(("Stop", "Stoppen"));
            roundButtonStop.ToolTip = Localizer.GetString(("Execute a controlled stop", "Bewegung geregelt stoppen"));

            toggleBoxGpe.Caption = Localizer.GetString(Localizer.TEXT_CHECK_BOX_GPE);
            textBlockGpeHint.ToolTip = Localizer.GetString(Localizer.TEXT_TOOL_TIP_GPE_EXPLANATION);
        }

        public void OnModuleChange(ModuleItem item)
        {
            legacy = item.Summary.Version.Major <= 4;
            // A missing type is treated as EGI_80 for both checks.
            eguegk = Bks.IsEGU(item.Summary.Type ?? BksGripperType.EGI_80) || Bks.IsEGK(item.Summary.Type ?? BksGripperType.EGI_80);

            // Refreshes the texts because the reference tooltip depends on the flag just computed.
            OnCultureChange();

            // Relies on legacy and eguegk already being set for the new module.
            UpdateUser(item.Summary.User.Value);

            // Resets GPE for each new module, so a checked state never carries over to the next
            // one.
            toggleBoxGpe.IsChecked = false;
            toggleBoxGpe.Visibility = item.Summary.Version.Major >= 5 ? Visibility.Visible : Visibility.Collapsed;
            // A missing brake value leaves the toggle enabled.
            toggleBoxGpe.IsEnabled = item.Summary.Brake ?? true;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // When the helper reports a change relative to 510, wide selects captioned 140-wide
            // buttons and otherwise caption-less 80-wide ones.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 510, out bool wide))
            {
                roundButtonFastStop.IsCaptionVisible = roundButtonAcknowledge.IsCaptionVisible = roundButtonReference.IsCaptionVisible = roundButtonStop.IsCaptionVisible = wide;
                roundButtonFastStop.Width = roundButtonAcknowledge.Width = roundButtonReference.Width = roundButtonStop.Width = wide ? 140 : 80;
            }
        }

        private void OnButtonClickFastStop(object sender, RoutedEventArgs e)
        {
            // Sends two control-flag values: FastStop, then None.
            new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null, new BksControlFlags[] { BksControlFlags.FastStop, BksControlFlags.None }).Enqueue();
        }

        private void OnButtonClickAcknowledge(object sender, RoutedEventArgs e)
        {
            new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null, new BksControlFlags[] { BksControlFlags.FastStop, BksControlFlags.FastStop | BksControlFlags.Ack }).Enqueue();
        }

        private void OnButtonClickReference(object sender, RoutedEventArgs e)
        {
            if (legacy)
            {
                new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null, new BksControlFlags[] { BksControlFlags.FastStop, BksControlFlags.Ref | BksControlFlags.FastStop | Gpe }).Enqueue();
            }
            else
            {
                // Firmware 5 or later uses a command instead: SingleReference for EGU/EGK and
                // Referencing for other types.
                new BksTaskSendCommand(this.FindLogicalParent<TargetOperation>().Item, eguegk ? BksCommandCode.SingleReference : BksCommandCode.Referencing).Enqueue();
            }
        }

        private void OnButtonClickStop(object sender, RoutedEventArgs e)
        {
            new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null, new BksControlFlags[] { BksControlFlags.FastStop, BksControlFlags.FastStop | BksControlFlags.Stop | Gpe }).Enqueue();
        }

        public void UpdateUser(BksUserLevel user)
        {
            // For example, an EGK module on version 5 with a USER-level login hides the button,
            // while legacy or other gripper types always show it.
            roundButtonReference.Visibility = legacy || !eguegk || user > BksUserLevel.USER ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
