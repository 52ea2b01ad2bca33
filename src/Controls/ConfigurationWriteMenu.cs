/*
 * Offers write actions for the parameters in the enclosing ConfigurationPanel, either sending them
 * to the target or saving them to a .prmx file. The TargetOperation and panel found at load time
 * supply the target item for every BksTaskWriteParameter and the visible groups to iterate. A
 * click recomputes which entries are enabled and opens the context menu, and a menu entry
 * dispatches to one of the public actions. The write actions only enqueue tasks, whereas
 * SaveToFile collects the parameters' Origin objects and saves them in a single call.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Win = Microsoft.Win32;

namespace Melbevex.Controls
{
    public partial class ConfigurationWriteMenu : RoundButton, ILocalizable
    {
        /***********************************************************************************************/
        #region "Properties"

        TargetOperation targetOperation;
        /// <summary>
        /// Both fields are set in OnButtonLoaded, and every action dereferences them without
        /// checks.
        /// </summary>
        ConfigurationPanel configurationPanel;

        #endregion
        /***********************************************************************************************/
        #region "Construction / Destruction"

        public ConfigurationWriteMenu()
        {
            InitializeComponent();
            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            menuItemSelected.Header = Localizer.GetString(("Write selected", "Selektierte schreiben"));
            // The gesture text is display-only in WPF, so the F2 and Ctrl+F2 keys must be bound
            // elsewhere.
            menuItemSelected.InputGestureText = Localizer.GetString(("F2", "F2"));
            menuItemChanged.Header = Localizer.GetString(("Write changed", "Geänderte schreiben"));
            menuItemAll.Header = Localizer.GetString(("Write all allowed", "Alle erlaubten schreiben"));
            menuItemAll.InputGestureText = Localizer.GetString(("Ctrl+F2", "Strg+F2"));
            menuItemSaveSelected.Header = Localizer.GetString(("Save selected to file...", "Selektierte in Datei speichern..."));
            menuItemSaveAll.Header = Localizer.GetString(("Save all to file...", "Alle in Datei speichern..."));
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
            // "Write selected" and "Save selected" share one flag: at least one visible group has
            // a selection.
            menuItemSelected.IsEnabled =
            menuItemSaveSelected.IsEnabled = configurationPanel.VisibleGroups.Exists(i => i.List.SelectedItems.Count > 0);

            menuItemChanged.IsEnabled = configurationPanel.VisibleGroups.Exists(i => i.List.Items.Cast<ConfigurationParameter>().Any(j => j.IsChanged));

            // "Write all allowed" needs some parameter with IsWritable set, which matches the
            // filter in WriteAll.
            menuItemAll.IsEnabled = configurationPanel.VisibleGroups.Exists(i => i.List.Items.Cast<ConfigurationParameter>().Any(j => j.IsWritable));

            // "Save all" only needs any visible parameter.
            menuItemSaveAll.IsEnabled = configurationPanel.VisibleGroups.Exists(i => i.List.Items.Count > 0);
            VisualUtils.ShowContextMenu(this);
        }

        void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The handler dispatches on the sender's identity, and the bool argument picks
            // selection (true) or everything (false).
            if (sender == menuItemSelected)
                WriteSelected();
            else if (sender == menuItemChanged)
                WriteChanged();
            else if (sender == menuItemAll)
                WriteAll();
            else if (sender == menuItemSaveSelected)
                SaveToFile(true);
            else if (sender == menuItemSaveAll)
                SaveToFile(false);
        }

        /// <summary>
        /// Only IsWritable parameters are queued here. WriteSelected and WriteChanged apply no such
        /// filter.
        /// </summary>
        public void WriteAll()
        {
            foreach (var group in configurationPanel.VisibleGroups)
                foreach (ConfigurationParameter item in group.List.Items)
                    if (item.IsWritable)
                        new BksTaskWriteParameter(targetOperation.Item, item.Origin).Enqueue();
        }

        public void WriteSelected()
        {
            foreach (ConfigurationGroup group in configurationPanel.VisibleGroups)
                foreach (ConfigurationParameter item in group.List.SelectedItems)
                    new BksTaskWriteParameter(targetOperation.Item, item.Origin).Enqueue();
        }

        /// <summary>
        /// Parameters are queued in display order, one task each, against targetOperation.Item.
        /// </summary>
        public void WriteChanged()
        {
            foreach (ConfigurationGroup group in configurationPanel.VisibleGroups)
                foreach (ConfigurationParameter item in group.List.Items)
                    if (item.IsChanged)
                        new BksTaskWriteParameter(targetOperation.Item, item.Origin).Enqueue();
        }

        public void SaveToFile(bool selected)
        {
            var dlg = new Win.SaveFileDialog
            {
                Title = (selected ? menuItemSaveSelected.Header : menuItemSaveAll.Header).ToString().TrimEnd('.'),
                DefaultExt = "prmx",
                Filter = Localizer.GetString(("Configuration data (*.{0})|*.{0}", "Konfigurationsdaten (*.{0})|*.{0}"), "prmx"),
                InitialDirectory = App.Settings.ConfigurationPath,
            };
            if (MainWindow.ExecuteModal(dlg))
            {
                // The folder is stored before saving, so it is remembered even if the write fails.
                App.Settings.ConfigurationPath = System.IO.Path.GetDirectoryName(dlg.FileName);
                try
                {
                    var parameters = new List<AdiParameter>();
                    foreach (var group in configurationPanel.VisibleGroups)
                    {
                        // The choice between selection and all items is made per group, so a
                        // selection-only save still gathers selections from every visible group.
                        IEnumerable items = selected ? group.List.SelectedItems : group.List.Items;
                        foreach (ConfigurationParameter item in items)
                            parameters.Add(item.Origin);
                    }
                    // The byte order and first-byte length of the first collected parameter are
                    // used for the whole file, and parameters are written in ascending code order.
                    // Reached from the menu, the enabling rules guarantee at least one parameter.
                    // An empty list would throw on parameters[0], and that exception lands in the
                    // catch below.
                    AdiParameter.SaveRawData(dlg.FileName, parameters[0].IntelFormat, parameters[0].FirstByteLength, parameters.OrderBy(i => i.Descriptor.Code));
                    // The message shows how many parameters went into the file.
                    MessageWindow.ShowMessage(Localizer.GetString(("{0} parameter(s) saved in the file\n{1}", "{0} Parameter gespeichert in der Datei\n{1}"), parameters.Count, dlg.FileName), dlg.Title, MessageWindowPicture.Information, MessageWindowButtons.Ok, MessageWindowResult.Ok);
                }
                catch (Exception ex)
                {
                    // Any exception from collecting or saving is shown under the dialog title.
                    MessageWindow.ShowException(dlg.Title, ex);
                }
            }
        }

        #endregion
    }
}
