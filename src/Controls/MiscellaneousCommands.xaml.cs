/*
 * Panel of maintenance commands for one module. OnModuleChange reads the module's firmware
 * version, brake flag, connection type and debug support, then refreshes the localized texts and
 * button visibility. UpdateUser narrows the visible buttons to the current user level. Each click
 * handler takes the target module from the enclosing TargetOperation and either queues a control
 * write or command task or calls the module item directly; factory reset and erase first need a
 * Yes confirmation.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex.Controls
{
    public partial class MiscellaneousCommands : UserControl, ILocalizable, IModuleItemControl
    {
        /// <summary>
        /// True for firmware major version 4 or lower; it changes the zero vector tooltip and which
        /// users see that button.
        /// </summary>
        private bool legacy;
        /// <summary>
        /// Whether the module's socket offers the dbg_msg_req parameter; the Debug button needs it.
        /// </summary>
        private bool debug;

        public MiscellaneousCommands()
        {
            InitializeComponent();
            // Registers this control so that OnCultureChange rewrites the captions and tooltips
            // when the culture changes.
            Localizer.SubscribeCultureChange(this, true);
        }

        /// <summary>
        /// Each text is given as an English and German pair. The requirements in the tooltips
        /// mirror the visibility rules in UpdateUser and OnModuleChange, so the two should change
        /// together.
        /// </summary>
        public void OnCultureChange()
        {
            roundButtonShutdown.Caption = Localizer.GetString(("Shutdown", "Abschaltung"));
            roundButtonShutdown.ToolTip = Localizer.GetString(("Prepare the module for shutdown", "Modul zum Abschalten vorbereiten"));

            roundButtonReboot.Caption = Localizer.GetString(("Reboot", "Neustart"));
            roundButtonReboot.ToolTip = Localizer.GetString(("Restart the module", "Modul neu starten"));

            roundButtonReleaseBrake.Caption = Localizer.GetString(("Open brake", "Bremse öff."));
            roundButtonReleaseBrake.ToolTip = Localizer.GetString(("Open the brake for a short time\nRequirement: error state", "Bremse für kurze Zeit öffnen\nVoraussetzung: Fehlerzustand"));

            roundButtonBrakeTest.Caption = Localizer.GetString(("Brake test", "Bremsentest"));
            roundButtonBrakeTest.ToolTip = Localizer.GetString(("Check the holding capability of the brake", "Die Haltefähigkeit der Bremse prüfen"));

            roundButtonFactory.Caption = Localizer.GetString(("Factory reset", "Werkseinst."));
            roundButtonFactory.ToolTip = Localizer.GetString(("Reset most parameters\nRequirement: error state", "Die meisten Parameter zurücksetzen\nVoraussetzung: Fehlerzustand"));

            roundButtonVector.Caption = Localizer.GetString(("Zero vector", "Nullvektor"));
            // Only this tooltip depends on state, which is why OnModuleChange calls
            // OnCultureChange again after setting legacy.
            roundButtonVector.ToolTip = Localizer.GetString(legacy ? ("Detect zero vector offset\nRequirement: no error state and user ROOT", "Nullvektor-Offset ermitteln\nVoraussetzung: Kein Fehlerzustand und Nutzer ROOT") : ("Detect zero vector offset\nRequirement: no error state and user at least SERVICE", "Nullvektor-Offset ermitteln\nVoraussetzung: Kein Fehlerzustand und Nutzer ab SERVICE"));

            roundButtonDebug.Caption = Localizer.GetString(("Debug", "Debug"));
            roundButtonDebug.ToolTip = Localizer.GetString(("Store debug messages", "Debug-Meldungen speichern"));

            roundButtonErase.Caption = Localizer.GetString(("Erase all", "Alles löschen"));
            roundButtonErase.ToolTip = Localizer.GetString(("Reset the entire configuration\nRequirement: error state and user ROOT", "Die gesamte Konfiguration zurücksetzen\nVoraussetzung: Fehlerzustand und Nutzer ROOT"));

            roundButtonFirmware.Caption = Localizer.GetString(("Firmware", "Firmware"));
            roundButtonFirmware.ToolTip = Localizer.GetString(("Flash firmware", "Firmware flashen"));
        }

        public void OnModuleChange(ModuleItem item)
        {
            // Both flags must be set before the calls below, because the tooltip and UpdateUser
            // read them. Version 4.x counts as legacy and 5.0 does not.
            legacy = item.Summary.Version.Major <= 4;
            debug = (item.Module as BksModule).Socket.HasParameter(BksParameterCode.dbg_msg_req);

            OnCultureChange();

            UpdateUser(item.Summary.User.Value);

            // The brake buttons hide only when Brake equals false; any other value shows them. The
            // test also needs version 5.2 or later, so a 5.1 module with a brake shows only the
            // release button.
            roundButtonReleaseBrake.Visibility = item.Summary.Brake != false ? Visibility.Visible : Visibility.Collapsed;
            roundButtonBrakeTest.Visibility = item.Summary.Brake != false && item.Summary.Version >= new Version(5, 2) ? Visibility.Visible : Visibility.Collapsed;
            // Firmware flashing is offered only over service, web or RTU sockets.
            roundButtonFirmware.Visibility = item.IsServiceSocket || item.IsWebSocket || item.IsRtuSocket ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // When WidthChangedOverThreshold reports a change around 510, all nine buttons switch
            // together: large gives 140-wide buttons with captions, otherwise 80-wide buttons
            // without captions.
            if(sizeInfo.WidthChangedOverThreshold(510.0, out bool large))
            {
                roundButtonShutdown.Width = roundButtonReboot.Width = roundButtonReleaseBrake.Width = roundButtonBrakeTest.Width = roundButtonFactory.Width = roundButtonVector.Width = roundButtonDebug.Width = roundButtonErase.Width = roundButtonFirmware.Width = large ? 140 : 80;
                roundButtonShutdown.IsCaptionVisible = roundButtonReboot.IsCaptionVisible = roundButtonReleaseBrake.IsCaptionVisible = roundButtonBrakeTest.IsCaptionVisible = roundButtonFactory.IsCaptionVisible = roundButtonVector.IsCaptionVisible = roundButtonDebug.IsCaptionVisible = roundButtonErase.IsCaptionVisible = roundButtonFirmware.IsCaptionVisible = large;
            }
        }

        /// <summary>
        /// The four control handlers pass the same FastStop argument and differ only in the flag
        /// that is combined with FastStop in the last argument: PrepShutdown, Softreset, ReleaseBrk
        /// or BrakeTest.
        /// </summary>
        private void OnButtonClickShutdown(object sender, RoutedEventArgs e)
        {
            new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null, BksControlFlags.FastStop, BksControlFlags.FastStop | BksControlFlags.PrepShutdown).Enqueue();
        }

        private void OnButtonClickReboot(object sender, RoutedEventArgs e)
        {
            new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null, BksControlFlags.FastStop, BksControlFlags.FastStop | BksControlFlags.Softreset).Enqueue();
        }

        private void OnButtonClickReleaseBrake(object sender, RoutedEventArgs e)
        {
            new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null, BksControlFlags.FastStop, BksControlFlags.FastStop | BksControlFlags.ReleaseBrk).Enqueue();
        }

        private void OnButtonClickBrakeTest(object sender, RoutedEventArgs e)
        {
            new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null, BksControlFlags.FastStop, BksControlFlags.BrakeTest | BksControlFlags.FastStop).Enqueue();
        }

        private void OnButtonClickFactory(object sender, RoutedEventArgs e)
        {
            // Runs only on an explicit Yes: the default is No, and both No and closing with Escape
            // (result None) skip the command. The clicked button's caption becomes the dialog
            // title.
            if(MessageWindow.ShowMessage(Localizer.GetString(("The user-specific parameters and the diagnostic memory will be reset to factory settings. Please note that the module must be restarted after the reset in order to continue to operate it. Do you want to execute?", "Die nutzerspezifischen Parameter und der Diagnosespeicher werden auf Werkseinstellungen zurückgesetzt. Bitte beachten, dass das Modul nach der Rücksetzung neu zu starten ist um es weiter zu bedienen. Möchten Sie ausführen?")), (sender as RoundButton).Caption, MessageWindowPicture.Question, MessageWindowButtons.YesNo, MessageWindowResult.No) == MessageWindowResult.Yes)
            {
                new BksTaskSendCommand(this.FindLogicalParent<TargetOperation>().Item, BksCommandCode.FactoryReset, 2000.0).Enqueue();
            }
        }

        private void OnButtonClickVector(object sender, RoutedEventArgs e)
        {
            new BksTaskSendCommand(this.FindLogicalParent<TargetOperation>().Item, BksCommandCode.ZeroVectorSearch).Enqueue();
        }

        private void OnButtonClickDebug(object sender, RoutedEventArgs e)
        {
            this.FindLogicalParent<TargetOperation>().Item.StoreDebug();
        }

        private void OnButtonClickErase(object sender, RoutedEventArgs e)
        {
            // Uses the same Yes-only confirmation as the factory reset, and warns that the first
            // reboot after erasing takes up to 30 seconds.
            if(MessageWindow.ShowMessage(Localizer.GetString(("All parameters and the diagnostic memory will be reset to factory settings. Please note that the module must be restarted after the reset in order to continue to operate it. The first reboot takes up to 30 seconds. Do you want to execute?", "Alle Parameter und der Diagnosespeicher werden auf Werkseinstellungen zurückgesetzt. Bitte beachten, dass das Modul nach der Rücksetzung neu zu starten ist um es weiter zu bedienen. Der erste Neustart dauert bis zu 30 Sekunden. Möchten Sie ausführen?")), (sender as RoundButton).Caption, MessageWindowPicture.Question, MessageWindowButtons.YesNo, MessageWindowResult.No) == MessageWindowResult.Yes)
            {
                new BksTaskSendCommand(this.FindLogicalParent<TargetOperation>().Item, BksCommandCode.ErasePersistentUserData, 2000.0).Enqueue();
            }
        }

        private void OnButtonClickFirmware(object sender, RoutedEventArgs e)
        {
            this.FindLogicalParent<TargetOperation>().Item.FlashFirmware();
        }

        /// <summary>
        /// Public so the visible buttons can follow a user change without a module change; it
        /// relies on legacy and debug from the last OnModuleChange. A SERVICE user sees Zero vector
        /// only on non-legacy firmware, ROOT always sees it, and only ROOT sees Erase.
        /// </summary>
        public void UpdateUser(BksUserLevel user)
        {
            roundButtonVector.Visibility = user == BksUserLevel.ROOT || (user == BksUserLevel.SERVICE && !legacy) ? Visibility.Visible : Visibility.Collapsed;
            // Compares BksUserLevel with >=, so every level ordered at or above SERVICE qualifies,
            // provided the socket supports debug messages.
            roundButtonDebug.Visibility = user >= BksUserLevel.SERVICE && debug ? Visibility.Visible : Visibility.Collapsed;
            roundButtonErase.Visibility = user == BksUserLevel.ROOT ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
