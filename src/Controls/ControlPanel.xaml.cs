/*
 * Localizes the headers and info texts of the command boxes and shows either the legacy or the new
 * gripping and jogging box, depending on the selected module's version. It also remembers each
 * box's collapsed state in App.Settings. OnUserControlInitialized restores those states at
 * start-up, and OnCollapsibleBoxCollapseChanged writes them back whenever the user opens or closes
 * a box, so each settings flag and its box must stay paired the same way in both methods.
 * OnModuleChange takes the module item and switches the version-dependent variants.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : UserControl, Selvinex.Common.ILocalizable, IModuleItemControl
    {
        public ControlPanel()
        {
            InitializeComponent();
            // Registers this control for culture changes, with OnCultureChange as the callback;
            // any call to it needs the named boxes that InitializeComponent creates, so
            // registration comes after it.
            Selvinex.Common.Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            // Each GetString call passes the English and German texts as one pair.
            collapsibleBoxGeneralCommands.Header = Selvinex.Common.Localizer.GetString(("General", "Allgemein"));

            collapsibleBoxPositioningCommand.Header = Selvinex.Common.Localizer.GetString(("Positioning", "Positionsfahrt"));
            collapsibleBoxPositioningCommand.Info = Selvinex.Common.Localizer.GetString(("Movement to an absolute or relative position", "Bewegung zum Anfahren einer absoluten oder relativen Position"));

            // Legacy and new variants share one header and info text, because once OnModuleChange
            // has run only one box of each pair is visible.
            collapsibleBoxGrippingCommandLegacy.Header = collapsibleBoxGrippingCommandNew.Header = Selvinex.Common.Localizer.GetString(("Gripping", "Greifen"));
            collapsibleBoxGrippingCommandLegacy.Info = collapsibleBoxGrippingCommandNew.Info = Selvinex.Common.Localizer.GetString(("Gripping a workpiece on a defined or undefined position", "Greifvorgang auf ein definiertes oder undefiniertes Werkstück"));

            collapsibleBoxJoggingCommandLegacy.Header = collapsibleBoxJoggingCommandNew.Header = Selvinex.Common.Localizer.GetString(("Jogging", "Tipp-Betrieb"));
            collapsibleBoxJoggingCommandLegacy.Info = collapsibleBoxJoggingCommandNew.Info = Selvinex.Common.Localizer.GetString(("A slow movement is enabled as long as the button is activated and in case of an unblocked module.\nReleasing the button leads to a controlled stop.", "Eine langsame Bewegung läuft solange die Taste gedrückt wird und das Modul nicht blockiert ist.\nBeim Loslassen der Taste wird der kontrollierte Stopp ausgeführt."));

            collapsibleBoxMiscellaneousCommands.Header = Selvinex.Common.Localizer.GetString(("System", "System"));
        }

        /// <summary>
        /// Gripping switches at major version 5 and jogging at 5.2, so a module can mix variants.
        /// For example, 4.9 shows both legacy boxes, 5.1 shows the new gripping box with the legacy
        /// jogging box, and 5.2 or later shows both new boxes.
        /// </summary>
        public void OnModuleChange(ModuleItem item)
        {
            bool isVersion5 = item.Summary.Version.Major >= 5;
            collapsibleBoxGrippingCommandLegacy.Visibility = !isVersion5 ? Visibility.Visible : Visibility.Collapsed;
            collapsibleBoxGrippingCommandNew.Visibility = isVersion5 ? Visibility.Visible : Visibility.Collapsed;

            // Version comparison checks major, then minor, then further parts, so 5.1.9 stays
            // below 5.2 and 5.2.0 counts as reached.
            bool isVersion52 = item.Summary.Version >= new Version(5, 2);
            collapsibleBoxJoggingCommandLegacy.Visibility = !isVersion52 ? Visibility.Visible : Visibility.Collapsed;
            collapsibleBoxJoggingCommandNew.Visibility = isVersion52 ? Visibility.Visible : Visibility.Collapsed;
        }

        #region GUI Events

        /// <summary>
        /// Each settings flag is true when its box was closed, so true maps to Closed and false to
        /// Opened; in the designer this block is skipped, so App.Settings is not read there.
        /// </summary>
        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                collapsibleBoxPositioningCommand.Mode = App.Settings.PositioningCommand ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;

                collapsibleBoxGrippingCommandLegacy.Mode = App.Settings.GrippingCommandLegacy ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
                collapsibleBoxGrippingCommandNew.Mode = App.Settings.GrippingCommandNew ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;

                collapsibleBoxJoggingCommandLegacy.Mode = App.Settings.JoggingCommandLegacy ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
                collapsibleBoxJoggingCommandNew.Mode = App.Settings.JoggingCommandNew ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;

                collapsibleBoxMiscellaneousCommands.Mode = App.Settings.MiscellaneousCommands ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
            }

            // Makes the control its own DataContext so XAML bindings resolve against it; unlike
            // the settings block, this also runs in design mode.
            DataContext = this;
        }

        /// <summary>
        /// Handles collapse changes for all six boxes by matching the sender, storing true for
        /// Closed to mirror the restore in OnUserControlInitialized; a box not listed here changes
        /// no setting.
        /// </summary>
        private void OnCollapsibleBoxCollapseChanged(object sender, EventArgs e)
        {
            if (sender == collapsibleBoxPositioningCommand)
            {
                App.Settings.PositioningCommand = collapsibleBoxPositioningCommand.Mode == CollapsibleBoxMode.Closed;
            }
            else if (sender == collapsibleBoxGrippingCommandLegacy)
            {
                App.Settings.GrippingCommandLegacy = collapsibleBoxGrippingCommandLegacy.Mode == CollapsibleBoxMode.Closed;
            }
            else if (sender == collapsibleBoxGrippingCommandNew)
            {
                App.Settings.GrippingCommandNew = collapsibleBoxGrippingCommandNew.Mode == CollapsibleBoxMode.Closed;
            }
            else if (sender == collapsibleBoxJoggingCommandLegacy)
            {
                App.Settings.JoggingCommandLegacy = collapsibleBoxJoggingCommandLegacy.Mode == CollapsibleBoxMode.Closed;
            }
            else if (sender == collapsibleBoxJoggingCommandNew)
            {
                App.Settings.JoggingCommandNew = collapsibleBoxJoggingCommandNew.Mode == CollapsibleBoxMode.Closed;
            }
            else if (sender == collapsibleBoxMiscellaneousCommands)
            {
                App.Settings.MiscellaneousCommands = collapsibleBoxMiscellaneousCommands.Mode == CollapsibleBoxMode.Closed;
            }
        }

        #endregion
    }
}
