/*
 * Main window that serves as the single place where time-stamped events from worker threads are
 * turned into log entries and UI updates. Producers call OnEvent, which only enqueues into a
 * concurrent queue; ProcessEvents, started on a 1 ms timer once the window source exists, drains
 * that queue and dispatches each event by its sender and concrete type to the work area logs or to
 * target selection. When a tick finds the queue empty, the idle check runs instead. Closing saves
 * window state and terminates the scan, engine and writer. ExecuteModal wraps dialogs in a counter
 * whose delayed events dim the window while any dialog is open.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Melbevex.Controls;
using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.IO;
using static Melbevex.Controls.TargetSelection;

namespace Melbevex
{
    public partial class MainWindow : ZoomableWindow, IListener
    {
        private readonly DebugLogger logger = new DebugLogger("MainWindow");
        /// <summary>
        /// Collects printable characters from text-input CAN frames across successive frames, so a
        /// debug line split over several frames is logged as one entry.
        /// </summary>
        private readonly StringBuilder debug = new StringBuilder();
        /// <summary>
        /// Filled by OnEvent from any thread and drained only by ProcessEvents, which is what lets
        /// ProcessEvents touch UI controls.
        /// </summary>
        private readonly ConcurrentQueue<TimeEvent> events = new ConcurrentQueue<TimeEvent>();

        /// <summary>
        /// Yields null when the application's main window is not a MainWindow, because of the 'as'
        /// cast.
        /// </summary>
        public static MainWindow Current { get { return Application.Current.MainWindow as MainWindow; } }

        public MainWindow()
        {
            InitializeComponent();
            // Set after InitializeComponent, so it takes the place of any title the markup
            // assigns.
            Title = Utils.GetAppCaption();
        }

        /// <summary>
        /// State is restored before the event timer starts, so no queued event is handled against
        /// an unrestored window.
        /// </summary>
        private void OnWindowSourceInitialized(object sender, EventArgs e)
        {
            // restore main window state
            RestoreState(App.Settings.MainWindow);

            // start event processor
            StartTimer((sender, e) => ProcessEvents(), TimeSpan.FromMilliseconds(1));
        }

        /// <summary>
        /// Each component is stopped only if it exists, thanks to the null-conditional calls; the
        /// port scan gets 100 ms to end, while the engine and the writer get 2000 ms each.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // save main window state
            App.Settings.MainWindow = BackupState();

            // stop communication
            workArea.interactionArea.targetSelection.PortScan?.Terminate(100);
            workArea.interactionArea.targetSelection.InteractionEngine?.Terminate(2000);
            workArea.Writer?.Terminate(2000);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The base handler runs first, so the shortcuts below act on every F2/F4 press whether
            // or not the base marks it handled.
            base.OnPreviewKeyDown(e);

            // Shortcuts act only while the configuration panel is visible: plain F2 writes the
            // selection, Ctrl+F2 writes everything, and any other modifier combination does
            // nothing.
            if (e.Key == Key.F2 && workArea.interactionArea.targetOperation.rightPanel.configurationPanel.IsVisible)
            {
                if (Keyboard.Modifiers == ModifierKeys.None)
                    workArea.interactionArea.targetOperation.rightPanel.configurationPanel.configurationWriteMenu.WriteSelected();
                else if (Keyboard.Modifiers == ModifierKeys.Control)
                    workArea.interactionArea.targetOperation.rightPanel.configurationPanel.configurationWriteMenu.WriteAll();
            }
            else if (e.Key == Key.F4 && workArea.interactionArea.targetOperation.rightPanel.configurationPanel.IsVisible)
            {
                // Plain F4 reads the selection and Ctrl+F4 reads everything; other modifiers are
                // ignored.
                if (Keyboard.Modifiers == ModifierKeys.None)
                    workArea.interactionArea.targetOperation.rightPanel.configurationPanel.configurationReadMenu.ReadSelected();
                else if (Keyboard.Modifiers == ModifierKeys.Control)
                    workArea.interactionArea.targetOperation.rightPanel.configurationPanel.configurationReadMenu.ReadAll();
            }
        }

        /// <summary>
        /// Safe to call from any thread because it only enqueues; the event is handled later, on
        /// the next timer tick that drains the queue.
        /// </summary>
        public void OnEvent(TimeEvent e)
        {
            // proxy events to the main thread
            events.Enqueue(e);
        }

        private void ProcessEvents()
        {
            // The trailing else belongs to this if, so ProcessIdle runs only on ticks that find
            // the queue empty, never after a batch. Message, error and warning events are logged
            // and then still go through the sender-based chain below, since that chain starts a
            // separate if.
            if (events.Count > 0)
            while (events.TryDequeue(out TimeEvent e))
            {
                // process common events
                if (e is TaskThread.MessageEvent m)
                    workArea.LogCommon(m.Message, e.Time);

                else if (e is TaskThread.ErrorEvent t)
                    workArea.LogError(t.Error, e.Time);

                else if (e is TaskThread.WarningEvent w)
                    workArea.LogWarning(w.Warning, e.Time);

                // process communication port events
                if (e.Sender is CommunicationPort port)
                {
                    // Only one branch of this chain runs per event, so each port event yields at
                    // most one line here, in addition to any common log line above.
                    if (e is CanPort.SendEvent cs)
                        workArea.LogOutput(Localizer.GetString(("0x{0:X}: Data output {1}", "0x{0:X}: Datenausgang {1}"), cs.Frame.Identifier, BitConverter.ToString(cs.Frame.Data)), e.Time);

                    else if (e is CanPort.ReceiveEvent cr)
                    {
                        // Every received CAN frame is logged; frames on the text-input identifier
                        // are also fed byte by byte into the debug buffer.
                        workArea.LogInput(Localizer.GetString(("0x{0:X}: Data input {1}", "0x{0:X}: Dateneingang {1}"), cr.Frame.Identifier, BitConverter.ToString(cr.Frame.Data)), e.Time);

                        // special debug capabilities for certain modules
                        if (cr.Frame.Identifier == ServiceConnection.FRAME_ID_TEXT_INPUT)
                        for (byte j = 0; j < cr.Frame.Data.Length; j++)
                        {
                            // Bytes below 0x20 are dropped, so the newline itself never enters the
                            // buffer but still triggers the flush below.
                            if (cr.Frame.Data[j] >= 0x20)
                                debug.Append((char)cr.Frame.Data[j]);

                            // Example: bytes 'O','K','\n' append "OK", then the newline logs
                            // "DEBUG: OK" and clears the buffer. Without a newline, the flush
                            // happens once the buffer reaches 256 characters.
                            if (cr.Frame.Data[j] == '\n' || debug.Length > 255)
                            {
                                workArea.LogCommon($"DEBUG: {debug}", e.Time);
                                debug.Clear();
                            }
                        }
                    }

                    else if (e is CyclicPort.SendEvent ys)
                        workArea.LogOutput(Localizer.GetString((" {0}: Cyclic write {1}", "{0}: Zyklisches Schreiben {1}"), ys.Slave, BitConverter.ToString(ys.Data)), e.Time);

                    else if (e is CyclicPort.ReceiveEvent yr)
                        workArea.LogInput(Localizer.GetString(("{0}: Cyclic read {1}", "{0}: Zyklisches Lesen {1}"), yr.Slave, BitConverter.ToString(yr.Data)), e.Time);

                    else if (e is CyclicPort.WriteEvent yw)
                        workArea.LogOutput(Localizer.GetString(("{0}: Acyclic write 0x{1:X4} {2}", "{0}: Azyklisches Schreiben 0x{1:X4} {2}"), yw.Slave, yw.Index, BitConverter.ToString(yw.Data)), e.Time);

                    else if (e is CyclicPort.ReadEvent yx)
                        workArea.LogInput(Localizer.GetString(("{0}: Acyclic read 0x{1:X4} {2}", "{0}: Azyklisches Lesen 0x{1:X4} {2}"), yx.Slave, yx.Index, BitConverter.ToString(yx.Data)), e.Time);

                    else if (e is IolinkPort.SendEvent js)
                        workArea.LogOutput(Localizer.GetString(("{0}: Cyclic write {1}", "{0}: Zyklisches Schreiben {1}"), port.Channel, BitConverter.ToString(js.Data)), e.Time);

                    else if (e is IolinkPort.ReceiveEvent jr)
                        workArea.LogInput(Localizer.GetString(("{0}: Cyclic read {1}", "{0}: Zyklisches Lesen {1}"), port.Channel, BitConverter.ToString(jr.Data)), e.Time);

                    else if (e is IolinkPort.WriteEvent jw)
                        workArea.LogOutput(Localizer.GetString(("{0}: Acyclic write 0x{1:X4} 0x{2:X2} {3}", "{0}: Azyklisches Schreiben 0x{1:X4} 0x{2:X2} {3}"), port.Channel, jw.Index, jw.Subindex, BitConverter.ToString(jw.Data)), e.Time);

                    else if (e is IolinkPort.ReadEvent jx)
                        workArea.LogInput(Localizer.GetString(("{0}: Acyclic read 0x{1:X4} 0x{2:X2} {3}", "{0}: Azyklisches Lesen 0x{1:X4} 0x{2:X2} {3}"), port.Channel, jx.Index, jx.Subindex, BitConverter.ToString(jx.Data)), e.Time);

                    else if (e is IolinkPort.NotifyEvent jy)
                        workArea.LogInput($"{port.Channel}: Event 0x{jy.Info.Code:X4} {jy.Info.Source} {jy.Info.Type} {jy.Info.Mode}", e.Time);

                    else if (e is FlowPort.SendEvent ws)
                        workArea.LogOutput(Localizer.GetString(("{0}: Data output {1}", "{0}: Datenausgang {1}"), port.Channel, BitConverter.ToString(ws.Data)), e.Time);

                    else if (e is FlowPort.ReceiveEvent wr)
                        workArea.LogInput(Localizer.GetString(("{0}: Data input {1}", "{0}: Dateneingang {1}"), port.Channel, BitConverter.ToString(wr.Data)), e.Time);

                    else if (e is GenericEthernet.HttpRequestEvent gs)
                        workArea.LogOutput(Localizer.GetString(("{0}: HTTP request {1}", "{0}: HTTP-Abfrage {1}"), gs.Host, gs.Text), e.Time);

                    else if (e is GenericEthernet.HttpResponseEvent gr)
                        workArea.LogInput(Localizer.GetString(("{0}: HTTP response {1}", "{0}: HTTP-Antwort {1}"), gr.Host, gr.Text.Length > 255 ? gr.Text.Substring(0, 255) + "..." : gr.Text), e.Time);

                    else if (e is CommunicationPort.OpenEvent)
                        workArea.LogCommon(Localizer.GetString(("Interface '{0}' is opened", "Schnittstelle '{0}' ist geöffnet"), port), e.Time);

                    else if (e is CommunicationPort.CloseEvent)
                        workArea.LogCommon(Localizer.GetString(("Interface '{0}' is closed", "Schnittstelle '{0}' ist geschlossen"), port), e.Time);

                    else if (e is CommunicationPort.FlushEvent)
                        workArea.LogInput(Localizer.GetString(("Interface '{0}' is flushed", "Schnittstelle '{0}' ist geleert"), port), e.Time);

                    else if (e is CanPort.AcceptEvent an)
                        workArea.LogInput(Localizer.GetString(("Interface '{0}' accepts frames in range 0x{1:X}..0x{2:X}", "Schnittstelle '{0}' akzeptiert Frames im Bereich 0x{1:X}..0x{2:X}"), port, an.First, an.Last), e.Time);
                }

                // process interaction task events
                else if (e.Sender is InteractionTask task && e is InteractionTaskEvent f)
                {
                    // Events with an empty or whitespace message produce no log line, but they
                    // still reach target selection below.
                    if (!string.IsNullOrWhiteSpace(f.Message))
                    {
                        var description = $"{task.Module}: {f.Message}";

                        // A cancel is logged as an error with no fault attached; fail and error
                        // events carry their fault or error into the ErrorInfo.
                        if (e is InteractionTask.CancelEvent)
                            workArea.LogError(new ErrorInfo(description), e.Time);

                        else if (e is InteractionTask.FailEvent s)
                            workArea.LogError(new ErrorInfo(description, s.Fault), e.Time);

                        else if (e is InteractionTask.ErrorEvent t)
                            workArea.LogError(new ErrorInfo(description, t.Error), e.Time);

                        else if (e is InteractionTask.WarningEvent w)
                            workArea.LogWarning(new WarningInfo(description, w.Notices), e.Time);
                        
                        else
                            workArea.LogInteraction(description, e.Time);
                    }

                    // Every interaction task event is forwarded, whether or not it was logged.
                    workArea.interactionArea.targetSelection.ProcessEvent(f);
                } 

                // process interaction task queue events
                else if (e.Sender is InteractionEngine)
                {
                    if (e is TaskThread.StartEvent)
                        workArea.LogCommon(Localizer.GetString(("Communication is starting...", "Kommunikation wird gestartet...")), e.Time);
                    
                    else if (e is TaskThread.FinishEvent)
                        workArea.LogCommon(Localizer.GetString(("Communication is stopped", "Kommunikation ist gestoppt")), e.Time);
                    
                    else if (e is TaskThread.FailEvent t)
                    {
                        // A failed communication thread is logged and communication is shut down,
                        // so the UI does not keep waiting on a dead engine.
                        workArea.LogError(new ErrorInfo(Localizer.GetString(("Communication is failed!", "Kommunikation ist unterbrochen!")), t.Fault), e.Time);
                        workArea.interactionArea.targetSelection.ShutdownCommunication();
                    }

                    else if (e is InteractionEngine.StartSearchEvent)
                        workArea.LogCommon(Localizer.GetString(("Searching for modules...", "Module werden gesucht...")), e.Time);

                    else if (e is InteractionEngine.FailSearchEvent s)
                    {
                        // On a failed search the module list is cleared with an empty array,
                        // passing true, the same flag a successful search passes when it has
                        // warnings.
                        workArea.LogError(s.Fault, e.Time);
                        workArea.interactionArea.targetSelection.RefreshModuleList(new InteractionModule[0], true);
                    }

                    else if (e is InteractionEngine.FinishSearchEvent fs)
                    {
                        // filter out BKS5 simulation sockets
                        var modules = Array.FindAll(fs.Modules, i => !((i as BksModule).Socket is VirtualSocket));
                        // The filtered list is used only for this log line; string.Join uses each
                        // module's ToString. Example: three modules, one on a VirtualSocket, log
                        // two names.
                        workArea.LogCommon(modules.Length > 0 ? Localizer.GetString(("Found modules: {0}", "Gefundene Module: {0}"), string.Join(", ", modules)) : Localizer.GetString(("No modules are found!", "Keine Module sind gefunden!")), e.Time);

                        Array.ForEach(fs.Warnings, i => workArea.LogWarning(i, e.Time));
                        // Target selection receives the unfiltered module array, including
                        // simulation sockets.
                        workArea.interactionArea.targetSelection.RefreshModuleList(fs.Modules, fs.Warnings.Length > 0);
                    }
                }

                // process port list scan events
                else if (e.Sender is PortScan scan && (e is TaskThread.FinishEvent || e is TaskThread.FailEvent))
                    workArea.interactionArea.targetSelection.RefreshPortList(scan.Result, true);

                // process log writer events
                else if (e.Sender is LogWriter)
                    workArea.OnEvent(e);

                // process user interface events
                else if (e is SwitchToOperationEvent ss)
                    workArea.interactionArea.SwitchToOperation(ss.Item);

                // process modal window notification event and dim main window
                else if (e is DialogQueueEvent)
                {
                    // The counter is read when the delayed event is handled, not when it was
                    // raised. If a dialog opens and closes within 100 ms, both events see a count
                    // of 0 with no dimming active, so no fade happens at all.
                    if (DialogQueueEvent.Counter == 0 && dimming)
                    {
                        dimming = false;
                        // The dimming flag ensures each fade starts once per transition rather
                        // than on every queued event; Compose blends it with any fade still
                        // running.
                        container.BeginAnimation(OpacityProperty, new DoubleAnimation { From = 0.7, To = 1, Duration = TimeSpan.FromMilliseconds(500) }, HandoffBehavior.Compose);
                    }
                    else if (DialogQueueEvent.Counter > 0)
                    {
                        if (!dimming)
                        {
                            dimming = true;
                            container.BeginAnimation(OpacityProperty, new DoubleAnimation { From = 1, To = 0.7, Duration = TimeSpan.FromMilliseconds(500) }, HandoffBehavior.Compose);
                        }
                    }
                }
            }
            else
            {
                // check lost connections
                workArea.interactionArea.targetSelection.ProcessIdle();
            }
        }

        /// <summary>
        /// Records whether the fade to 0.7 has been applied; only ProcessEvents reads or writes it.
        /// </summary>
        private bool dimming = false;

        /// <summary>
        /// Marker event that only announces a change in the modal dialog count; it carries no data
        /// of its own.
        /// </summary>
        internal class DialogQueueEvent : TimeEvent
        {
            /// <summary>
            /// Number of dialogs currently open through ExecuteModal; shared by all dialogs because
            /// it is static.
            /// </summary>
            public static int Counter { get; private set; }

            /// <summary>
            /// Always created with the current main window as its sender.
            /// </summary>
            private DialogQueueEvent() : base(Current) { }

            public static void Increment() { ++Counter; DelayedNotification(); }
            /// <summary>
            /// Going below zero throws before any notification is sent, so an unbalanced Decrement
            /// surfaces instead of leaving the count negative.
            /// </summary>
            public static void Decrement() { --Counter; if (Counter < 0) throw new InvalidOperationException(); DelayedNotification(); }

            /// <summary>
            /// Queues a notification after 100 ms from a thread-pool continuation through OnEvent,
            /// which is why the counter is checked on the UI thread only when the event is
            /// dequeued.
            /// </summary>
            public static void DelayedNotification()
            {
                // The main window is captured now, on the calling thread, rather than inside the
                // delayed continuation.
                var interlocutor = Current as IListener;
                var e = new DialogQueueEvent();
                Task.Delay(100).ContinueWith(_ => interlocutor.OnEvent(e));
            }
        }

        /// <summary>
        /// Increment runs inside the try, so Decrement in finally runs even if ShowDialog throws; a
        /// null dialog result is returned as false.
        /// </summary>
        public static bool ExecuteModal(ZoomableWindow window)
        {
            try { DialogQueueEvent.Increment(); return window.ShowDialog().GetValueOrDefault(); }
            finally { DialogQueueEvent.Decrement(); }
        }

        /// <summary>
        /// Same counting and null-to-false handling as the window overload, applied to file
        /// dialogs.
        /// </summary>
        public static bool ExecuteModal(Microsoft.Win32.FileDialog window)
        {
            try { DialogQueueEvent.Increment(); return window.ShowDialog().GetValueOrDefault(); }
            finally { DialogQueueEvent.Decrement(); }
        }

        /// <summary>
        /// Same counting and null-to-false handling, applied to print dialogs.
        /// </summary>
        public static bool ExecuteModal(PrintDialog window)
        {
            try { DialogQueueEvent.Increment(); return window.ShowDialog().GetValueOrDefault(); }
            finally { DialogQueueEvent.Decrement(); }
        }
    }
}
