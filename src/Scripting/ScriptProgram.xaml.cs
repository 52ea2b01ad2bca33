/*
 * Hosts one script as a numbered list of instruction entries that can be edited, deleted, copied,
 * run and cancelled. The entries collection is the list box's item source, and each ScriptEntry
 * wraps a ScriptInstruction with its 1-based line number and display text, raising change
 * notifications for the view. Loading, adding and editing convert or edit instructions against the
 * item of the enclosing TargetOperation, while start and stop are passed to the enclosing
 * ScriptPanel. Editing and removal do nothing while IsRunning is true or when the program was
 * built as not editable.
 */
using Melbevex.Controls;
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melbevex.Scripting
{
    public partial class ScriptProgram : ILocalizable
    {
        /// <summary>
        /// The change callback keeps IsNotRunning equal to the negation of IsRunning, and their
        /// defaults, false and true, already agree.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register(nameof(IsRunning), typeof(bool), typeof(ScriptProgram), new PropertyMetadata(false, IsRunningChangedCallback));
        public static readonly DependencyProperty IsNotRunningProperty = DependencyProperty.Register(nameof(IsNotRunning), typeof(bool), typeof(ScriptProgram), new PropertyMetadata(true));
        public static readonly DependencyProperty ScriptEmptyTextProperty = DependencyProperty.Register(nameof(ScriptEmptyText), typeof(string), typeof(ScriptProgram));

        /// <summary>
        /// Static, so it is shared by every ScriptProgram. It remembers the list box whose
        /// selection changed last, so a selection in one program clears the selection in another.
        /// </summary>
        private static ListBox selection;
        /// <summary>
        /// Fixed at construction. It decides menu visibility, the width threshold for compact
        /// buttons, and whether edit and remove do anything.
        /// </summary>
        private readonly bool editable;
        private readonly ObservableCollection<ScriptEntry> entries = new ObservableCollection<ScriptEntry>();

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        private static void IsRunningChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as ScriptProgram).IsNotRunning = !(bool)e.NewValue;

        public bool IsNotRunning
        {
            get { return (bool)GetValue(IsNotRunningProperty); }
            private set { SetValue(IsNotRunningProperty, value); }
        }

        public string ScriptEmptyText
        {
            get { return (string)GetValue(ScriptEmptyTextProperty); }
            private set { SetValue(ScriptEmptyTextProperty, value); }
        }

        public ScriptProgram(bool editable)
        {
            InitializeComponent();

            // Because the list is bound to the observable collection, adds, removals and clears
            // show up without a manual refresh. The next statement stores editable and shows or
            // collapses both menus together.
            listBox.ItemsSource = entries;

            (scriptFileMenu.Visibility, scriptEditMenu.Visibility) = (this.editable = editable) ? (Visibility.Visible, Visibility.Visible) : (Visibility.Collapsed, Visibility.Collapsed);

            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            ScriptEmptyText = Localizer.GetString(("The script is empty.", "Der Skript ist leer."));

            scriptEditMenu.Caption = Localizer.GetString(("Edit", "Editieren"));
            scriptEditMenu.ToolTip = Localizer.GetString(("Edit script", "Skript editieren"));
            scriptFileMenu.Caption = Localizer.GetString(("File", "Datei"));
            scriptFileMenu.ToolTip = Localizer.GetString(("Load or save script", "Skript laden oder speichern"));
            roundButtonStart.Caption = Localizer.GetString(("Execute", "Ausführen"));
            roundButtonStart.ToolTip = Localizer.GetString(("Execute script", "Skript ausführen"));
            roundButtonStop.Caption = Localizer.GetString(("Cancel", "Abbrechen"));
            roundButtonStop.ToolTip = Localizer.GetString(("Cancel script\nFast stop will be executed", "Skript abbrechen\nSchnellstopp wird ausgeführt"));

            // Re-reads each entry's Description so the entry text is refreshed after a culture
            // change. ToList takes a snapshot before iterating.
            entries.ToList().ForEach(i => i.Text = i.Instruction.Description);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The threshold is 510 when the menus are visible and 210 otherwise. When a crossing
            // is reported, verbose selects 140-pixel buttons with captions; otherwise the buttons
            // are 80 pixels wide with no captions.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, editable ? 510 : 210, out bool verbose))
            {
                (roundButtonStart.Width, roundButtonStop.Width, scriptFileMenu.Width, scriptEditMenu.Width) = (verbose ? 140 : 80, verbose ? 140 : 80, verbose ? 140 : 80, verbose ? 140 : 80);
                (roundButtonStart.IsCaptionVisible, roundButtonStop.IsCaptionVisible, scriptFileMenu.IsCaptionVisible, scriptEditMenu.IsCaptionVisible) = (verbose, verbose, verbose, verbose);
            }
        }

        private void OnListBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                EditSelectedEntry();
            }
            else if (e.Key == Key.Delete)
            {
                RemoveSelectedEntries();
            }
            else if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && (sender as ListBox).SelectedItems.Count > 0)
            {
                // Ctrl+C matches only when Control is the only modifier held. Entries are copied
                // in line order, whatever order they were selected in, one "line. text" row each.
                // Passing true to SetDataObject keeps the text on the clipboard after the
                // application exits.
                var builder = new StringBuilder();
                foreach (ScriptEntry item in (sender as ListBox).SelectedItems.Cast<ScriptEntry>().OrderBy(i => i.Line))
                {
                    builder.AppendLine($"{item.Line}. {item.Text}");
                }
                Clipboard.SetDataObject(builder.ToString(), true);
            }
        }

        private void OnListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e) => EditSelectedEntry();

        private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the previous list box only when it is a different one, so at most one list
            // keeps a selection across programs.
            if (selection is not null && selection != sender)
            {
                selection.SelectedItems.Clear();
            }
            selection = sender as ListBox;
        }

        /// <summary>
        /// Passes a new array, so later additions or removals in entries do not change what the
        /// panel received.
        /// </summary>
        private void OnButtonClickStart(object sender, RoutedEventArgs e) => VisualUtils.FindLogicalParent<ScriptPanel>(this).StartProgram(this, entries.ToArray());

        private void OnButtonClickStop(object sender, RoutedEventArgs e)
        {
            // The panel is stopped first. Then a control write is queued for the target's item,
            // with FastStop followed by None as its flags.
            VisualUtils.FindLogicalParent<ScriptPanel>(this).StopProgram();
            new BksTaskWriteControl(VisualUtils.FindLogicalParent<TargetOperation>(this).Item, null, null, null, new[] { BksControlFlags.FastStop, BksControlFlags.None }).Enqueue();
        }

        /// <summary>
        /// Returns the instructions in list order. An empty script gives an empty array.
        /// </summary>
        public ScriptInstruction[] GetInstructions()
        {
            List<ScriptInstruction> instructions = new List<ScriptInstruction>();
            foreach (ScriptEntry entry in entries)
            {
                instructions.Add(entry.Instruction);
            }
            return instructions.ToArray();
        }

        public void SetInstructions(params ScriptInstruction[] instructions)
        {
            entries.Clear();
            // Looks up the target item once, then converts each instruction for it and numbers the
            // entries from 1, replacing any earlier contents.
            var item = VisualUtils.FindLogicalParent<TargetOperation>(this).Item;
            for (int i = 0; i < instructions.Length; i++)
            {
                entries.Add(new ScriptEntry(i + 1, ScriptInstruction.Convert(item, instructions[i])));
            }
        }

        public void AddInstruction(ScriptInstruction instruction) => entries.Add(new ScriptEntry(entries.Count + 1, ScriptInstruction.Convert(VisualUtils.FindLogicalParent<TargetOperation>(this).Item, instruction)));

        public void EditSelectedEntry()
        {
            // With several entries selected, SelectedItem is the first selected one, so only that
            // entry is edited. An instruction without settings shows an information message
            // instead of an editor. When Edit returns false, the entry is left unchanged.
            if (IsNotRunning && listBox.SelectedItem is not null && editable)
            {
                ScriptInstruction instruction = (listBox.SelectedItem as ScriptEntry).Instruction;
                if (!instruction.HasSettings)
                {
                    MessageWindow.ShowMessage(Localizer.GetString(("The instruction '{0}' has no settings for editing.", "Die Anweisung '{0}' hat keine Einstellungen zum Editieren."), Localizer.GetString(instruction.Identifier)),
                                              Localizer.GetString(("Edit instruction", "Anweisung editieren")),
                                              MessageWindowPicture.Information,
                                              MessageWindowButtons.Ok,
                                              MessageWindowResult.Ok);
                }
                else if (ScriptInstruction.Edit(VisualUtils.FindLogicalParent<TargetOperation>(this).Item, false, instruction, out instruction))
                {
                    (listBox.SelectedItem as ScriptEntry).SetInstruction(instruction);
                }
            }
        }

        public void RemoveSelectedEntries()
        {
            if (IsNotRunning && listBox.SelectedItems.Count > 0 && editable)
            {
                // The selection is copied first because removing items from entries also changes
                // SelectedItems, which must not be enumerated while it changes.
                foreach (ScriptEntry entry in new List<ScriptEntry>(listBox.SelectedItems.Cast<ScriptEntry>()))
                {
                    entries.Remove(entry);
                }
                for (int i = 0; i < entries.Count; i++)
                {
                    entries[i].Line = i + 1;
                }
            }
        }

        /// <summary>
        /// Unlike removal, this clears the list without checking IsRunning or editable.
        /// </summary>
        public void ClearAll() => entries.Clear();
    }

    /// <summary>
    /// Row model for one script line. Each property setter raises PropertyChanged only when the
    /// value actually changes.
    /// </summary>
    public class ScriptEntry : System.ComponentModel.INotifyPropertyChanged
    {
        public ScriptInstruction Instruction { get; private set; }

        private int line;
        public int Line
        {
            get { return line; }
            set { if (line != value) { line = value; NotifyPropertyChanged(); } }
        }
        private string text;
        public string Text
        {
            get { return text; }
            set { if (text != value) { text = value; NotifyPropertyChanged(); } }
        }
        private bool running;
        public bool IsRunning
        {
            get { return running; }
            set { if (running != value) { running = value; NotifyPropertyChanged(); } }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns the line field directly, so no notification is raised, then takes Text from the
        /// instruction.
        /// </summary>
        public ScriptEntry(int line, ScriptInstruction instruction)
        {
            this.line = line;
            SetInstruction(instruction);
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = "") => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));

        /// <summary>
        /// Stores the instruction and copies its Description into Text, so the row updates through
        /// the Text change notification.
        /// </summary>
        public void SetInstruction(ScriptInstruction instruction) => Text = (Instruction = instruction).Description;
    }
}
