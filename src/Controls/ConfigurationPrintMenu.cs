/*
 * Builds printable reports of the configuration parameters shown in the enclosing
 * ConfigurationPanel and sends them to a printer or a PDF file, covering either only the changed
 * parameters or all of them. When the button loads, it looks up the TargetOperation and
 * ConfigurationPanel above it. Each button click re-enables the four menu entries from the panel's
 * current content and opens the context menu. A menu entry calls SendToPrinter or SaveToPdf, which
 * show a modal dialog, build the report and then show either a success message or the exception.
 * The parent lookup in OnButtonLoaded must run before any click, because both fields are used
 * without null checks.
 */
using Selvinex.Common;
using Selvinex.WPF;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Win = Microsoft.Win32;

namespace Melbevex.Controls
{
    public partial class ConfigurationPrintMenu : RoundButton, ILocalizable
    {
        /***********************************************************************************************/
        #region "Properties"

        TargetOperation targetOperation;
        /// <summary>
        /// Both fields are set only in OnButtonLoaded and stay null in the designer.
        /// </summary>
        ConfigurationPanel configurationPanel;

        #endregion
        /***********************************************************************************************/
        #region "Construction / Destruction"

        public ConfigurationPrintMenu()
        {
            InitializeComponent();
            // OnCultureChange sets all the menu texts, so the headers are filled through this
            // subscription.
            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            // Each tuple holds the English and the German text for the Localizer to choose from.
            // The trailing "..." is later trimmed so the header can be reused as a dialog title.
            menuItemChangesPrinter.Header = Localizer.GetString(("Print changes...", "Änderungen drucken..."));
            menuItemAllPrinter.Header = Localizer.GetString(("Print all...", "Alle drucken..."));
            menuItemChangesPdf.Header = Localizer.GetString(("Save changes to PDF...", "Änderungen in PDF speichern..."));
            menuItemAllPdf.Header = Localizer.GetString(("Save all to PDF...", "Alle in PDF speichern..."));
        }

        void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            // In the designer there is no live parent tree, so the lookups are skipped and both
            // fields stay null.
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
            // Chained assignment: both "changes" entries share one flag, which is true when any
            // visible group holds at least one parameter with IsChanged set.
            menuItemChangesPrinter.IsEnabled =
            menuItemChangesPdf.IsEnabled = configurationPanel.VisibleGroups.Exists(i => i.List.Items.Cast<ConfigurationParameter>().Any(j => j.IsChanged));

            // The "all" entries only need some visible group with a non-empty list.
            menuItemAllPrinter.IsEnabled =
            menuItemAllPdf.IsEnabled = configurationPanel.VisibleGroups.Exists(i => i.List.Items.Count > 0);
            // The flags are recomputed on every click, so the menu always matches the panel at the
            // moment it opens.
            VisualUtils.ShowContextMenu(this);
        }

        void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The handler dispatches on the sender's identity, and the bool argument picks the
            // changes-only report (true) or the full report (false).
            if (sender == menuItemChangesPrinter)
                SendToPrinter(true);
            else if (sender == menuItemAllPrinter)
                SendToPrinter(false);
            else if (sender == menuItemChangesPdf)
                SaveToPdf(true);
            else if (sender == menuItemAllPdf)
                SaveToPdf(false);
        }

        public void SendToPrinter(bool changed)
        {
            var dlg = new System.Windows.Controls.PrintDialog();
            // The title is taken from the current header, so "Print changes..." becomes "Print
            // changes" and follows the active language.
            var title = (changed ? menuItemChangesPrinter.Header : menuItemAllPrinter.Header).ToString().TrimEnd('.');
            // Nothing happens unless the modal dialog reports confirmation.
            if (MainWindow.ExecuteModal(dlg))
            {
                try
                {
                    // The report is built after a printer is chosen, so its paginator can use that
                    // printer's printable width and height.
                    var report = changed ? BuildReportChanges() : BuildReportAll();
                    // The application caption is passed as the print job's description.
                    dlg.PrintDocument(report.CreatePaginator(dlg.PrintableAreaWidth, dlg.PrintableAreaHeight), Utils.GetAppCaption());
                    MessageWindow.ShowMessage(Localizer.GetString(("The data is sent to the printer '{0}'.", "Die Daten sind zum Drucker '{0}' gesendet."), dlg.PrintQueue.Name), title, MessageWindowPicture.Information, MessageWindowButtons.Ok, MessageWindowResult.Ok);
                }
                catch (Exception ex)
                {
                    // A failure while building, paginating or printing the report is shown under
                    // the same title instead of propagating.
                    MessageWindow.ShowException(title, ex);
                }
            }
        }

        public void SaveToPdf(bool changed)
        {
            var dlg = new Win.SaveFileDialog
            {
                Title = (changed ? menuItemChangesPdf.Header : menuItemAllPdf.Header).ToString().TrimEnd('.'),
                DefaultExt = "pdf",
                Filter = Localizer.GetString(("PDF files (*.{0})|*.{0}", "PDF-Dateien (*.{0})|*.{0}"), "pdf"),
                InitialDirectory = App.Settings.PdfPath,
            };
            if (MainWindow.ExecuteModal(dlg))
            {
                // The folder is stored before the report is written, so it is remembered even if
                // saving fails.
                App.Settings.PdfPath = System.IO.Path.GetDirectoryName(dlg.FileName);
                try
                {
                    var report = changed ? BuildReportChanges() : BuildReportAll();
                    report.SaveToPdf(dlg.FileName);
                    MessageWindow.ShowMessage(Localizer.GetString(("Saved in the file\n{0}", "Gespeichert in der Datei\n{0}"), dlg.FileName), dlg.Title, MessageWindowPicture.Information, MessageWindowButtons.Ok, MessageWindowResult.Ok);
                }
                catch (Exception ex)
                {
                    MessageWindow.ShowException(dlg.Title, ex);
                }
            }
        }

        /// <summary>
        /// For every visible group, the group's caption is written only once, just before its first
        /// changed parameter. Clearing the caption to String.Empty marks it as written, so a group
        /// with no changes adds nothing. A group whose header is already empty gets no caption
        /// block at all.
        /// </summary>
        PrintableReport BuildReportChanges()
        {
            var report = new PrintableReport();
            // The header line joins the app caption, the module, the localized user label and the
            // current time with "  |  ".
            report.AddHeader(String.Join("  |  ", Utils.GetAppCaption(), targetOperation.Item.Module, Localizer.GetString(Localizer.TEXT_LABEL_USER_X, Localizer.GetString(targetOperation.Item.Summary.User)), DateTime.Now));
            foreach (var group in configurationPanel.VisibleGroups)
            {
                var caption = group.Container.Header;
                foreach (ConfigurationParameter item in group.List.Items)
                    if (item.IsChanged)
                    {
                        if (caption != String.Empty)
                        {
                            report.AddNext(String.Empty);
                            report.AddNext(caption, 0, BrandStyle.COLOR_DARK_BLUE);
                            report.AddNext(String.Empty);
                            caption = String.Empty;
                        }
                        // The clone is loaded from its snapshot to recover the earlier value
                        // without touching item.Origin. For example, a parameter going from 10 to
                        // 12 prints "Name: 10 -> 12" at offset 10, after its hex code at offset 0.
                        var snapshot = item.Origin.Clone();
                        snapshot.CopyDataFromSnapshot();
                        report.AddNext(new TextReportItem(item.Origin.Descriptor.CodeAsHex, 0), new TextReportItem(item.ParameterName + ": " + snapshot.TextWithUnit + " -> " + item.TextValue, 10));
                    }
            }
            return report;
        }

        /// <summary>
        /// Unlike the changes report, every parameter of every non-empty visible group is listed,
        /// in three columns at offsets 0, 15 and 70.
        /// </summary>
        PrintableReport BuildReportAll()
        {
            var report = new PrintableReport();
            report.AddHeader(String.Join("  |  ", Utils.GetAppCaption(), targetOperation.Item.Module, Localizer.GetString(Localizer.TEXT_LABEL_USER_X, Localizer.GetString(targetOperation.Item.Summary.User)), DateTime.Now));
            foreach (var group in configurationPanel.VisibleGroups)
                if (group.List.Items.Count > 0)
                {
                    report.AddNext(String.Empty);
                    report.AddNext(group.Container.Header, 0, BrandStyle.COLOR_DARK_BLUE);
                    report.AddNext(String.Empty);
                    // Each row uses the orange colour when the parameter's Origin reports that it
                    // does not hold valid data, and the dark text colour otherwise.
                    foreach (ConfigurationParameter item in group.List.Items)
                        report.AddNext(
                            new PrintableReportItem(item.Origin.Descriptor.CodeAsHex, 0, item.Origin.HasValidData ? BrandStyle.COLOR_DARK_TEXT : BrandStyle.COLOR_DARK_ORANGE),
                            new PrintableReportItem(item.ParameterName, 15, item.Origin.HasValidData ? BrandStyle.COLOR_DARK_TEXT : BrandStyle.COLOR_DARK_ORANGE),
                            new PrintableReportItem(item.TextValue, 70, item.Origin.HasValidData ? BrandStyle.COLOR_DARK_TEXT : BrandStyle.COLOR_DARK_ORANGE)
                        );
                }
            // An empty panel yields a report with only the header line.
            return report;
        }

        #endregion
    }
}
