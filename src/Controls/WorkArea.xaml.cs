/*
 * Shows categorised log entries in a log box and can copy them into a text file through a
 * LogWriter. Each Log method first checks its filter-menu switch, then appends the entry to the
 * log box in a category colour, and forwards it to the writer only while the writer reports
 * Running. The start button asks for a file, then creates and launches the writer and sets
 * IsWriterRunning; the stop button terminates the writer and clears the flag. OnEvent turns
 * task-thread start, finish and fail events into log entries. The split between the upper and
 * lower grid rows is read from App.Settings.WorkArea and written back to it.
 */
using Microsoft.Win32;
using Selvinex.Common;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaktionslogik für WorkArea.xaml
    /// </summary>
    public partial class WorkArea : UserControl, ILocalizable, IListener
    {
        /// <summary>
        /// Its change callback updates IsWriterNotRunning, so the two properties stay opposite
        /// whenever this one changes.
        /// </summary>
        public static readonly DependencyProperty IsWriterRunningProperty =
            DependencyProperty.Register(nameof(IsWriterRunning), typeof(bool), typeof(WorkArea),
            new PropertyMetadata(false, IsWriterRunningChangedCallback));

        /// <summary>
        /// The default true matches IsWriterRunning's default false, so the pair agrees before any
        /// change has happened.
        /// </summary>
        public static readonly DependencyProperty IsWriterNotRunningProperty =
            DependencyProperty.Register(nameof(IsWriterNotRunning), typeof(bool), typeof(WorkArea),
                new PropertyMetadata(true));

        /// <summary>
        /// Null until the first recording starts; each start replaces it with a new writer, and
        /// stopping leaves the old reference in place.
        /// </summary>
        public LogWriter Writer { get; private set; }

        public bool IsWriterRunning
        {
            get { return (bool)GetValue(IsWriterRunningProperty); }
            private set { SetValue(IsWriterRunningProperty, value); }
        }

        private static void IsWriterRunningChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WorkArea workArea = d as WorkArea;
            // The cast holds because the property is registered with WorkArea as its owner type.
            workArea.IsWriterNotRunning = !(bool)e.NewValue;
        }

        public bool IsWriterNotRunning
        {
            get { return (bool)GetValue(IsWriterNotRunningProperty); }
            private set { SetValue(IsWriterNotRunningProperty, value); }
        }

        public WorkArea()
        {
            InitializeComponent();
            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            // The start and stop buttons get the same caption; only their tooltips differ.
            barButtonRecordStart.Caption = barButtonRecordStop.Caption = Localizer.GetString(("Record", "Aufzeichnen"));
            barButtonRecordStart.ToolTip = Localizer.GetString(("Start recording to file", "Aufzeichnung in Datei starten"));
            barButtonRecordStop.ToolTip = Localizer.GetString(("Stop recording to file", "Aufzeichnung in Datei stoppen"));

            barButtonClear.Caption = Localizer.GetString(("Clear", "Löschen"));
            barButtonClear.ToolTip = Localizer.GetString(("Delete text output", "Textausgabe löschen"));

            filterMenu.Caption = Localizer.GetString(("Filter", "Filter"));
            filterMenu.ToolTip = Localizer.GetString(("Filter text output", "Textausgabe filtern"));
        }

        /// <summary>
        /// Turns task-thread lifecycle events into log entries; events of any other type are
        /// ignored.
        /// </summary>
        public void OnEvent(TimeEvent e)
        {
            if (e is Selvinex.Common.TaskThread.StartEvent)
            {
                // The start notice passes write false, so it is shown but not written to file; the
                // stop notice below passes true and reaches the file while the writer still
                // reports Running.
                LogCommon(Localizer.GetString(("Recording is started", "Aufzeichnung ist gestartet")), e.Time, false);
            }
            else if (e is Selvinex.Common.TaskThread.FinishEvent)
            {
                LogCommon(Localizer.GetString(("Recording is stopped", "Aufzeichnung ist gestoppt")), e.Time, true);
            }
            else if (e is Selvinex.Common.TaskThread.FailEvent)
            {
                LogError(new ErrorInfo(Localizer.GetString(("Recording is interrupted!", "Aufzeichnung ist unterbrochen!")), (e as Selvinex.Common.TaskThread.FailEvent).Fault), e.Time);
                // A failure clears IsWriterRunning, and through its callback sets
                // IsWriterNotRunning, without calling Terminate on the writer.
                IsWriterRunning = false;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The captions are toggled only when WidthChangedOverThreshold reports a change around
            // 560; isWide then shows or hides all four captions together.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 560.0, out bool isWide))
            {
                barButtonRecordStart.IsCaptionVisible =
                    barButtonRecordStop.IsCaptionVisible =
                    barButtonClear.IsCaptionVisible =
                    filterMenu.IsCaptionVisible = isWide;
            }
        }

        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The setting holds the two star weights as invariant-culture words; for example,
                // weights 3 and 1 give the upper row three quarters of the height.
                string[] words = Strings.GetWords(App.Settings.WorkArea);
                if (words.Length >= 2
                    && double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double upper)
                    && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lower))
                {
                    rowDefinitionUpper.Height = new GridLength(upper, GridUnitType.Star);
                    rowDefinitionLower.Height = new GridLength(lower, GridUnitType.Star);
                }
                else
                {
                    // A missing or unreadable setting falls back to weights 1 and 0, which gives
                    // the upper row all the height and collapses the lower row.
                    rowDefinitionUpper.Height = new GridLength(1.0, GridUnitType.Star);
                    rowDefinitionLower.Height = new GridLength(0.0, GridUnitType.Star);
                }
            }
            // This is set in design mode too, so bindings resolve against this control's own
            // properties.
            DataContext = this;
        }

        private void OnInteractionAreaSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only height changes matter, because only the row heights are stored; resizing in the
            // designer is never saved.
            if (!DesignerProperties.GetIsInDesignMode(this) && e.HeightChanged)
            {
                // Writes the star values in the same word order and invariant culture that
                // OnUserControlInitialized reads.
                App.Settings.WorkArea = Strings.WordSequence(rowDefinitionUpper.Height.Value.ToString(CultureInfo.InvariantCulture),
                                                             rowDefinitionLower.Height.Value.ToString(CultureInfo.InvariantCulture));
            }
        }

        private void OnLogBoxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Hidden rather than Collapsed, so the bar keeps its layout space while the log box
            // has zero height.
            logBar.Visibility = (e.NewSize.Height > 0.0) ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnButtonClickStartWriter(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                Title = Localizer.GetString(("Select file for recording", "Datei zur Aufzeichnung auswählen")),
                DefaultExt = "txt",
                Filter = Localizer.GetString(("Log files (*.{0})|*.{0}", "Logdateien (*.{0})|*.{0}"), "txt"),
                InitialDirectory = App.Settings.LogPath
            };

            // A cancelled dialog leaves the settings, the writer and the flag unchanged.
            if (MainWindow.ExecuteModal(dlg))
            {
                // Stores the chosen folder so that the next dialog opens there.
                App.Settings.LogPath = Path.GetDirectoryName(dlg.FileName);
                // write is false, so the file name is shown in the log box but is not written to
                // any file.
                LogCommon(Localizer.GetString(("Log file: {0}", "Logdatei: {0}"), dlg.FileName), DateTime.Now, false);

                // A new writer is created on every start, and IsWriterRunning is set right after
                // Launch rather than when the StartEvent arrives.
                Writer = new LogWriter(dlg.FileName);
                Writer.Launch();
                IsWriterRunning = true;
            }
        }

        private void OnButtonClickStopWriter(object sender, RoutedEventArgs e)
        {
            // The null-conditional call does nothing if no recording has ever started, and the
            // flag is cleared whatever Terminate does.
            Writer?.Terminate(1000);
            IsWriterRunning = false;
        }

        private void OnButtonClickClear(object sender, RoutedEventArgs e)
        {
            logBox.Clear();
        }

        /// <summary>
        /// Every Log method follows the same pattern: it does nothing when its filter is off;
        /// otherwise it appends the entry in its colour and copies it to the writer while Running
        /// is true. Only LogCommon can hold back the file copy, through write.
        /// </summary>
        public void LogCommon(string text, DateTime time, bool write = true)
        {
            if (filterMenu.StateCommon)
            {
                logBox.Append(text, LogBoxColor.Black, time);

                // Filtered-out text never reaches the file either, because the writer check sits
                // inside the filter check.
                if ((Writer?.Running == true) && write)
                {
                    Writer.Append(text, time);
                }
            }
        }

        /// <summary>
        /// Interaction entries are purple and have no write switch, so they go to file whenever
        /// recording is running.
        /// </summary>
        public void LogInteraction(string text, DateTime time)
        {
            if (filterMenu.StateInteraction)
            {
                logBox.Append(text, LogBoxColor.Purple, time);

                if (Writer?.Running == true)
                {
                    Writer.Append(text, time);
                }
            }
        }

        public void LogError(Exception exception, DateTime time)
        {
            if (filterMenu.StateError)
            {
                // The exception object is passed on as a whole, leaving its formatting to the log
                // box and the writer.
                logBox.Append(exception, time);

                if (Writer?.Running == true)
                {
                    Writer.Append(exception, time);
                }
            }
        }

        public void LogWarning(WarningInfo warning, DateTime time)
        {
            // Warnings use the error filter switch, so turning off errors hides warnings too.
            if (filterMenu.StateError)
            {
                logBox.Append(warning, time);

                if (Writer?.Running == true)
                {
                    Writer.Append(warning, time);
                }
            }
        }

        public void LogOutput(string text, DateTime time)
        {
            if (filterMenu.StateOutput)
            {
                logBox.Append(text, LogBoxColor.Cyan, time);

                if (Writer?.Running == true)
                {
                    Writer.Append(text, time);
                }
            }
        }

        public void LogInput(string text, DateTime time)
        {
            if (filterMenu.StateInput)
            {
                logBox.Append(text, LogBoxColor.Green, time);

                if (Writer?.Running == true)
                {
                    Writer.Append(text, time);
                }
            }
        }
    }
}
