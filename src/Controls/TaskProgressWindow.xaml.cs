using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Selvinex.Common;

namespace Melbevex.Controls
{
    /// <summary>
    /// Delayed/asynchronous background task with modal UI window.
    /// </summary>
    public partial class TaskProgressWindow : ZoomableWindow, IListener
    {
        #region attributes

        private readonly InteractionTask task;

        /// <summary>
        /// OnEvent only enqueues here and ProcessEvents drains the queue from the window's timer,
        /// so the controls are changed only from that callback and the notifying side is never held
        /// up.
        /// </summary>
        private readonly ConcurrentQueue<TimeEvent> events = new ConcurrentQueue<TimeEvent>();

        #endregion attributes

        #region instances

        /// <summary>
        /// Construct from interaction task and user interface window title.
        /// </summary>
        /// <param name="task">Background task to be used for animation and feedback.</param>
        /// <param name="title">Title to be used for modal user interface window.</param>
        /// <param name="cancel">True to enable the cancellation button, false otherwise.</param>
        /// <param name="warning">Optional warning text, hidden when empty.</param>
        public TaskProgressWindow(InteractionTask task, string title, bool cancel, string warning = null)
        {
            (this.task = task).Subscribe(this);
            this.InitializeComponent();

            this.Owner = MainWindow.Current;

            // The zoom is copied once, so later zoom changes in the main window are not followed.
            this.ZoomRatio = MainWindow.Current.ZoomRatio;

            this.textBlockTitle.Text = this.Title = title;
            this.textBlockMessage.Text = Localizer.GetString(("Please wait...", "Bitte warten..."));
            this.textBlockProgress.Text = "0%";
            // A null, empty or whitespace-only warning collapses the whole warning panel.
            if (string.IsNullOrWhiteSpace(warning))
            {
                this.stackPanelWarning.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.textBlockWarning.Text = warning;
            }
            this.roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
            this.roundButtonCancel.Visibility = cancel ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion instances

        #region events

        /// <summary>
        /// Bound to the `SourceInitialized` event in `TaskProgressWindow.xaml`.
        /// </summary>
        private void OnWindowSourceInitialized(object sender, EventArgs e)
        {
            // The task is enqueued only once the window source exists, after the constructor has
            // subscribed, so its first events already find a listener and wait in the queue.
            this.task.Enqueue();
            this.StartTimer(delegate (object timer, EventArgs args)
            {
                this.ProcessEvents();
            }, TimeSpan.FromMilliseconds(1));
        }

        /// <summary>
        /// Bound to the `Click` routed event in `TaskProgressWindow.xaml`.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Termination is requested only once; the window closes only when the resulting cancel
            // or finish event arrives.
            this.task.InvokeTermination();
            this.roundButtonCancel.IsEnabled = false;
        }

        /// <summary>
        /// Notification for the progress layer, please avoid time delay.
        /// </summary>
        /// <param name="e"></param>
        public void OnEvent(TimeEvent e)
        {
            // Signal the user interface thread:
            this.events.Enqueue(e);
        }

        #endregion events

        #region methods

        private void ProcessEvents()
        {
            while (this.events.TryDequeue(out TimeEvent e))
            {
                if (e is InteractionTask.FinishEvent || e is InteractionTask.CancelEvent)
                {
                    this.Close();
                }
                else if (e is InteractionTask.FailEvent fe)
                {
                    // The progress window is closed first, then the failure is shown on its own.
                    this.Close();
                    MessageWindow.ShowException(this.Title, fe.Fault);
                }
                else if (e is InteractionTask.MessageEvent me)
                {
                    this.textBlockMessage.Text = me.Message;
                }
                else if (e is InteractionTask.ProgressEvent pe)
                {
                    // The value is printed as received with no clamping, so 42 gives "42%".
                    this.textBlockProgress.Text = string.Format("{0}%", pe.Value);
                }
            }
        }

        #endregion methods
    }
}
