/*
 * Offers read actions for the parameters in the enclosing ConfigurationPanel, either reading them
 * from the target or loading values from a .prmx file. The lookups at load time supply the
 * TargetOperation, whose Item every read task is bound to, and the panel that supplies the visible
 * groups. A click enables the entries from the panel's state and opens the context menu, and a
 * menu entry dispatches to one of the four public actions. The read actions only enqueue
 * BksTaskReadParameter objects and do not wait for results, whereas a file load updates the
 * parameters in place.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Win = Microsoft.Win32;

namespace Melbevex.Controls
{
    public partial class ConfigurationReadMenu : RoundButton, ILocalizable
    {
        /***********************************************************************************************/
        #region "Properties"

        TargetOperation targetOperation;
        /// <summary>
        /// Both fields are set in OnButtonLoaded and stay null in design mode.
        /// </summary>
        ConfigurationPanel configurationPanel;

        #endregion
        /***********************************************************************************************/
        #region "Construction / Destruction"

        public ConfigurationReadMenu()
        {
            InitializeComponent();
            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            menuItemSelected.Header = Localizer.GetString(("Read selected", "Selektierte lesen"));
            // InputGestureText only displays the shortcut beside the entry in WPF; it does not
            // bind the key.
            menuItemSelected.InputGestureText = Localizer.GetString(("F4", "F4"));
            menuItemChanged.Header = Localizer.GetString(("Read changed", "Geänderte lesen"));
            menuItemAll.Header = Localizer.GetString(("Read all", "Alle lesen"));
            menuItemAll.InputGestureText = Localizer.GetString(("Ctrl+F4", "Strg+F4"));
            menuItemLoad.Header = Localizer.GetString(("Load from file...", "Aus Datei laden..."));
        }

        void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                targetOperation = VisualUtils.FindLogicalParent<TargetOperation>(this);
                configurationPanel = VisualUtils.FindLogicalParent<ConfigurationPanel>(this);
            }
        }

        #endregion
        /***********************************************************************************************/
        #region "Methods"

        void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Each entry is enabled only when its action has something to act on: a selection, a
            // changed parameter, or any parameter at all. "Load from file" is never disabled here.
            menuItemSelected.IsEnabled = configurationPanel.VisibleGroups.Exists(i => i.List.SelectedItems.Count > 0);
            menuItemChanged.IsEnabled = configurationPanel.VisibleGroups.Exists(i => i.List.Items.Cast<ConfigurationParameter>().Any(j => j.IsChanged));
            menuItemAll.IsEnabled = configurationPanel.VisibleGroups.Exists(i => i.List.Items.Count > 0);
            VisualUtils.ShowContextMenu(this);
        }

        void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The handler dispatches on the identity of the clicked menu item.
            if (sender == menuItemSelected)
                ReadSelected();
            else if (sender == menuItemChanged)
                ReadChanged();
            else if (sender == menuItemAll)
                ReadAll();
            else if (sender == menuItemLoad)
                LoadFromFile();
        }

        /// <summary>
        /// One read task is queued per selected parameter across all visible groups, each against
        /// targetOperation.Item and the parameter's Origin.
        /// </summary>
        public void ReadSelected()
        {
            foreach (ConfigurationGroup group in configurationPanel.VisibleGroups)
                foreach (ConfigurationParameter item in group.List.SelectedItems)
                    new BksTaskReadParameter(targetOperation.Item, item.Origin).Enqueue();
        }

        /// <summary>
        /// Only parameters marked IsChanged are re-read.
        /// </summary>
        public void ReadChanged()
        {
            foreach (var group in configurationPanel.VisibleGroups)
                foreach (ConfigurationParameter item in group.List.Items)
                    if (item.IsChanged)
                        new BksTaskReadParameter(targetOperation.Item, item.Origin).Enqueue();
        }

        /// <summary>
        /// Every parameter in every visible group gets a read task, in display order.
        /// </summary>
        public void ReadAll()
        {
            foreach (var group in configurationPanel.VisibleGroups)
                foreach (ConfigurationParameter item in group.List.Items)
                    new BksTaskReadParameter(targetOperation.Item, item.Origin).Enqueue();
        }

        /// <summary>
        /// Entries from the file are matched by descriptor code against every parameter in all
        /// visible groups. An entry with no visible match is ignored, and a code that appears in
        /// several groups updates each of them.
        /// </summary>
        public void LoadFromFile()
        {
            var dlg = new Win.OpenFileDialog
            {
                Title = menuItemLoad.Header.ToString().TrimEnd('.'),
                DefaultExt = "prmx",
                Filter = Localizer.GetString(("Configuration data (*.{0})|*.{0}", "Konfigurationsdaten (*.{0})|*.{0}"), "prmx"),
                InitialDirectory = App.Settings.ConfigurationPath,
            };
            if (MainWindow.ExecuteModal(dlg))
            {
                // The folder is stored before loading, so it is remembered even if the file turns
                // out to be unreadable.
                App.Settings.ConfigurationPath = System.IO.Path.GetDirectoryName(dlg.FileName);
                try
                {
                    bool? warningsFound, invalidDataType;
                    // LoadRawData returns entries keyed by descriptor code and reports its warning
                    // state through warningsFound, which is passed on to each import.
                    var data = AdiParameter.LoadRawData(dlg.FileName, out warningsFound, out invalidDataType);
                    foreach (var item in data)
                        foreach (var group in configurationPanel.VisibleGroups)
                            foreach (ConfigurationParameter parameter in group.List.Items)
                                if (parameter.Origin.Descriptor.Code == item.Key)
                                {
                                    parameter.Origin.ImportRawData(item.Value, warningsFound);
                                    // After import, the displayed text is refreshed and IsChanged
                                    // is set only when Origin no longer matches its snapshot, so a
                                    // loaded value equal to the last known value is not marked as
                                    // changed. Nothing is written to the target here.
                                    parameter.TextValue = parameter.Origin.TextWithUnit;
                                    parameter.IsChanged = !parameter.Origin.IsSnapshotAlike;
                                }
                }
                catch (Exception ex)
                {
                    // A failure in reading or importing the file is shown under the dialog title,
                    // and parameters updated before the failure keep their new values.
                    MessageWindow.ShowException(dlg.Title, ex);
                }
            }
        }

        #endregion
    }
}
