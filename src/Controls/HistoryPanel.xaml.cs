/*
 * Shows history entries read from the selected module in a searchable list, and lets the user copy
 * selected entries or save all of them to a text file. Reading runs through queued
 * BksTaskReadHistory tasks: OnShow or Refresh starts at index 0, and UpdateList receives each text
 * with its index, stores it and, while the panel is visible, queues the read of the next index.
 * Once the count range is left or an idle entry is reached, it starts again at 0. The task field
 * holds the last queued read, and its IsHandled decides whether a new one may be queued.
 * HistoryEntry splits each raw line into time, error code, description, file and line.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using Selvinex.Common;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaction logic for HistoryPanel.xaml
    /// </summary>
    public partial class HistoryPanel : UserControl, ILocalizable, IModuleItemControl
    {
        /// <summary>
        /// Holds every received entry; searching only filters the default collection view over it,
        /// so copy and save still see all items.
        /// </summary>
        private readonly ObservableCollection<HistoryEntry> entries = new ObservableCollection<HistoryEntry>();
        private ModuleItem item = null;
        private BksTaskReadHistory task = null;

        public HistoryPanel()
        {
            InitializeComponent();
            ListBox itemsControl = collapsibleBoxHistoryItems.Content as ListBox;
            itemsControl.ItemsSource = entries;

            var collectionView = CollectionViewSource.GetDefaultView(entries);
            // Keeps an item when the trimmed search text is empty or occurs, ignoring case, in its
            // raw text or in its formatted Error; e.g. "0x1a" matches an entry whose Error ends in
            // "0x1A".
            collectionView.Filter = (i) =>
            {
                return searchBox.Input.Trim() == string.Empty ||
                    (i as HistoryEntry).Text.IndexOf(searchBox.Input.Trim(), StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                    (i as HistoryEntry).Error.IndexOf(searchBox.Input.Trim(), StringComparison.InvariantCultureIgnoreCase) >= 0;
            };
            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            roundButtonRefresh.Caption = Localizer.GetString(("Refresh", "Aktualisieren"));
            roundButtonRefresh.ToolTip = Localizer.GetString(("Refresh history items", "Diagnosespeichereinträge aktualisieren"));
            roundButtonSave.Caption = Localizer.GetString(("Save...", "Speichern..."));
            roundButtonSave.ToolTip = Localizer.GetString(("Save all received history items", "Alle empfangenen Diagnosespeichereinträge speichern"));
            collapsibleBoxHistoryItems.Header = Localizer.GetString(("Received items", "Empfangene Einträge"));
        }

        /// <summary>
        /// Setting task to null lets the next OnShow queue a fresh read at index 0 for the new
        /// module, regardless of the old task's state.
        /// </summary>
        public void OnModuleChange(ModuleItem item)
        {
            this.item = item;
            this.task = null;
            entries.Clear();
            roundButtonSave.IsEnabled = false;
            searchBox.Clear();
        }

        #region GUI Events

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // When the helper reports a change around the 350 threshold, wide buttons become 140
            // wide with captions and narrow ones 80 wide without.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 350, out bool wide))
            {
                roundButtonRefresh.Width = roundButtonSave.Width = (wide ? 140 : 80);
                roundButtonRefresh.IsCaptionVisible = roundButtonSave.IsCaptionVisible = wide;
            }
        }

        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // A true setting means the box is closed, as in the other panels.
                collapsibleBoxHistoryItems.Mode = App.Settings.HistoryItems ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
            }
        }

        private void OnCollapsibleBoxCollapseChanged(object sender, EventArgs e)
        {
            App.Settings.HistoryItems = collapsibleBoxHistoryItems.Mode == CollapsibleBoxMode.Closed;
        }

        private void OnListBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.Modifiers must equal Control exactly, so Ctrl+Shift+C does not copy.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if ((collapsibleBoxHistoryItems.Content as ListBox).SelectedItems.Count > 0)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // Walks entries in list order and appends each selected one, so the clipboard
                    // follows the list order rather than the order of selection; the inner break
                    // stops at the first match.
                    foreach (var entry in entries)
                    {
                        foreach (var selectedItem in (collapsibleBoxHistoryItems.Content as ListBox).SelectedItems)
                        {
                            if (entry == selectedItem)
                            {
                                stringBuilder.AppendLine((selectedItem as HistoryEntry).Text);
                                break;
                            }
                        }
                    }

                    // Passing true asks the clipboard to keep the text after the application
                    // exits.
                    Clipboard.SetDataObject(stringBuilder.ToString(), true);
                }
            }
        }

        private void OnSearchBoxInputChanged(object sender, EventArgs e)
        {
            // Refresh re-runs the constructor's filter over all entries with the new search text.
            var collectionView = CollectionViewSource.GetDefaultView((collapsibleBoxHistoryItems.Content as ListBox).ItemsSource);
            collectionView.Refresh();
        }

        private void OnButtonClickRefresh(object sender, RoutedEventArgs e)
        {
            // A new read from index 0 is queued only once the previous task is handled, so clicks
            // during a read change nothing.
            if (task.IsHandled)
            {
                (task = new BksTaskReadHistory(item, 0)).Enqueue();
            }
        }

        private void OnButtonClickSave(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog()
            {
                Title = Localizer.GetString(("Save history", "Diagnosespeichereinträge speichern")),
                DefaultExt = "txt",
                Filter = Localizer.GetString(("Text files (*.{0})|*.{0}", "Text-Dateien (*.{0})|*.{0}"), "txt"),
                InitialDirectory = App.Settings.HistoryPath
            };

            if (MainWindow.ExecuteModal(saveFileDialog))
            {
                // The directory is remembered before writing, so it is kept even when the write
                // fails.
                App.Settings.HistoryPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                try
                {
                    using (var stream = new StreamWriter(saveFileDialog.FileName))
                    {
                        // Writes each entry's raw text, including entries hidden by the search
                        // filter.
                        foreach (var entry in entries)
                        {
                            stream.WriteLine(entry.Text);
                        }
                    }

                    MessageWindow.ShowMessage(
                        Localizer.GetString(("Saved in the file\n{0}", "Gespeichert in der Datei\n{0}"), saveFileDialog.FileName), saveFileDialog.Title,
                        MessageWindowPicture.Information, MessageWindowButtons.Ok, MessageWindowResult.Ok);
                }
                catch (Exception ex)
                {
                    MessageWindow.ShowException(saveFileDialog.Title, ex);
                }
            }
        }

        public void OnShow()
        {
            // Starts at index 0 when nothing was queued since the module change or the last read
            // is handled; otherwise the running chain goes on.
            if (this.task == null || task.IsHandled)
            {
                (task = new BksTaskReadHistory(item, 0)).Enqueue();
            }
        }

        private void OnItemToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The tooltip target sits in a ListBoxItem template whose Content is the HistoryEntry;
            // time, error, file and line rows are added only for non-blank fields.
            var item = ((sender as FrameworkElement).TemplatedParent as ListBoxItem).Content as HistoryEntry;
            (sender as FrameworkElement).ToolTip =
                Localizer.GetString(("Message", "Nachricht")) + ": " + item.Description +
                (!string.IsNullOrWhiteSpace(item.Time) ? "\n" + Localizer.GetString(("Time stamp", "Zeitstempel")) + ": " + item.Time : string.Empty) +
                (!string.IsNullOrWhiteSpace(item.Error) ? "\n" + Localizer.GetString(("Error code", "Fehlercode")) + ": " + item.Error : string.Empty) +
                (!string.IsNullOrWhiteSpace(item.File) ? "\n" + Localizer.GetString(("File path", "Dateipfad")) + ": " + item.File : string.Empty) +
                (!string.IsNullOrWhiteSpace(item.Line) ? "\n" + Localizer.GetString(("Line number", "Zeilennummer")) + ": " + item.Line : string.Empty);
        }

        #endregion

        /// <summary>
        /// An index equal to the count appends; a lower index with the same text keeps the list,
        /// while a different text removes everything from that index on and appends the new text; a
        /// higher index adds nothing. Example: 3 entries and index 1 with new text remove entries 2
        /// and 1, then add one, leaving 2.
        /// </summary>
        public void UpdateList(int index, string text)
        {
            if (entries.Count == index)
            {
                entries.Add(new HistoryEntry(text));
            }
            else if (entries.Count > index)
            {
                if (entries[index].Text != text)
                {
                    while (entries.Count > index)
                    {
                        entries.Remove(entries.Last());
                    }
                    entries.Add(new HistoryEntry(text));
                }
            }

            roundButtonSave.IsEnabled = entries.Count > 0;

            // The next read is queued only after the current task is handled and while the panel
            // is visible; a hidden panel stops the chain until OnShow.
            if (task.IsHandled)
            {
                if (IsVisible)
                {
                    // While the count lies in the range Utils.IsInRange checks for 1 to 31 and the
                    // last text is not an idle marker, the next read asks for index entries.Count,
                    // e.g. index 4 after four entries.
                    if (Utils.IsInRange(entries.Count, 1, 31) && !entries.Last().Text.Contains("Idle: no entry"))
                    {
                        (task = new BksTaskReadHistory(item, entries.Count)).Enqueue();
                    }
                    else
                    {
                        // Otherwise reading restarts at 0 to check the list from the top; a call
                        // for index 0 does not restart, so a history ending at its first entry
                        // stops the chain.
                        if (index > 0)
                        {
                            (task = new BksTaskReadHistory(item, 0)).Enqueue();
                        }
                    }
                }
            }
        }

    }

    public class HistoryEntry
    {
        // Enthält Fehlerdaten
        public string Text { get; private set; }
        // Beschreibung des Fehlers
        public string Description { get; private set; }
        // Uhrzeit des Fehlers
        public string Time { get; private set; }
        // Fehlercode
        public string Error { get; private set; }
        // Fehler Dateipfad
        public string File { get; private set; }
        // Fehler Zeilennummer
        public string Line { get; private set; }

        public bool HasNoTime => string.IsNullOrWhiteSpace(Time);
        public bool HasNoError => string.IsNullOrWhiteSpace(Error);

        public HistoryEntry(string text)
        {
            // Expects lines like "12:34:56 <0x1A> Motor stopped (src/drive.c::42)": group 1 time,
            // 2 two hex digits, 3 description, 4 file, 5 line number; group 3 is greedy, so the
            // description runs to the last " (" that still lets the rest match.
            var rgx = new System.Text.RegularExpressions.Regex(@"^(\d+:\d+:\d+)\s<0x([a-fA-F0-9]{2})>\s(.+)\s\((.+)::(.+)\)$");
            var match = rgx.Match(Text = text);
            // Without a match, Description is the whole text and the other fields are empty, which
            // makes HasNoTime and HasNoError true.
            Description = match.Success ? match.Groups[3].Value : text;
            Time = match.Success ? match.Groups[1].Value : string.Empty;
            // "00" yields no error; other digits are cast to BksErrorCode and shown as the enum's
            // text plus the hex, and a value the enum does not define prints as its decimal
            // number, e.g. "26 0x1A".
            Error = match.Success && match.Groups[2].Value != "00"
                ? $"{(Selvinex.BKS.BksErrorCode)byte.Parse(match.Groups[2].Value, System.Globalization.NumberStyles.HexNumber)} 0x{match.Groups[2].Value}"
                : string.Empty;
            // Prepends "..." unless the path already starts with "..", without a separator:
            // "src/drive.c" becomes "...src/drive.c".
            File = match.Success ? ((match.Groups[4].Value.StartsWith("..") ? string.Empty : "...") + match.Groups[4].Value) : string.Empty;
            Line = match.Success ? match.Groups[5].Value : string.Empty;
        }
    }
}
