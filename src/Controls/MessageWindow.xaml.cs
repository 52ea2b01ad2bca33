/*
 * Builds and shows a modal message dialog owned by the main window, with one of five pictures, a
 * set of button combinations and a preselected default button. The public constructors turn plain
 * strings or text and color pairs into MessageWindowItem rows, and all of them end in the private
 * constructor, which sets up pictures and buttons and limits the text width. ShowMessage creates
 * the window, runs it through MainWindow.ExecuteModal and then reads Result, which a button click
 * sets before closing. ShowException flattens an exception chain and its notices into one error
 * dialog.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.WPF;

namespace Melbevex.Controls
{
    public partial class MessageWindow : ZoomableWindow
    {
        /// <summary>
        /// Stays None unless a button closes the window; closing with Escape keeps None, so callers
        /// must treat None as no choice.
        /// </summary>
        public MessageWindowResult Result { get; private set; }

        private MessageWindow(IEnumerable<MessageWindowItem> items, string title, MessageWindowPicture picture, MessageWindowButtons buttons, MessageWindowResult preselection)
        {
            InitializeComponent();

            Owner = MainWindow.Current;

            Title = title;

            pictureInformation.Visibility = picture == MessageWindowPicture.Information ? Visibility.Visible : Visibility.Collapsed;
            pictureQuestion.Visibility = picture == MessageWindowPicture.Question ? Visibility.Visible : Visibility.Collapsed;
            pictureSuccess.Visibility = picture == MessageWindowPicture.Success ? Visibility.Visible : Visibility.Collapsed;
            pictureWarning.Visibility = picture == MessageWindowPicture.Warning ? Visibility.Visible : Visibility.Collapsed;
            pictureError.Visibility = picture == MessageWindowPicture.Error ? Visibility.Visible : Visibility.Collapsed;

            roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
            roundButtonYes.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_YES);
            roundButtonNo.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_NO);
            roundButtonRetry.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_RETRY);
            roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);

            // The button sets overlap: Cancel joins OkCancel, YesNoCancel and RetryCancel, while
            // Yes and No always appear together.
            roundButtonOk.Visibility = buttons == MessageWindowButtons.Ok || buttons == MessageWindowButtons.OkCancel ? Visibility.Visible : Visibility.Collapsed;
            roundButtonYes.Visibility = buttons == MessageWindowButtons.YesNo || buttons == MessageWindowButtons.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            roundButtonNo.Visibility = buttons == MessageWindowButtons.YesNo || buttons == MessageWindowButtons.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            roundButtonRetry.Visibility = buttons == MessageWindowButtons.RetryCancel ? Visibility.Visible : Visibility.Collapsed;
            roundButtonCancel.Visibility = buttons == MessageWindowButtons.OkCancel || buttons == MessageWindowButtons.YesNoCancel || buttons == MessageWindowButtons.RetryCancel ? Visibility.Visible : Visibility.Collapsed;

            // Only the button whose result matches preselection becomes default; a preselection of
            // None marks none.
            roundButtonOk.IsDefault = preselection == MessageWindowResult.Ok;
            roundButtonYes.IsDefault = preselection == MessageWindowResult.Yes;
            roundButtonNo.IsDefault = preselection == MessageWindowResult.No;
            roundButtonRetry.IsDefault = preselection == MessageWindowResult.Retry;
            roundButtonCancel.IsDefault = preselection == MessageWindowResult.Cancel;

            Result = MessageWindowResult.None;

            // Holds the widest wrap width among the non-blank items; it stays 0.0 when every text
            // is blank, and the list's MaxWidth is then set to zero.
            double maxTextWidth = 0.0;

            foreach (MessageWindowItem item in items)
            {
                if (!string.IsNullOrWhiteSpace(item.Text))
                {
                    var text = VisualUtils.FormatText(MainWindow.Current, item.Text);
                    // Starts from 60% of the screen width in unzoomed units: a 1920-wide screen at
                    // zoom 1.5 gives 1920 / 1.5 * 0.6 = 768. The assignment also copies the main
                    // window's zoom into this window.
                    text.MaxTextWidth = ScreenInfo.FromWindow(MainWindow.Current).Bounds.Width / (ZoomRatio = MainWindow.Current.ZoomRatio) * 0.6;

                    while (text.Height > 0.0 && text.Width / text.Height > 20.0)
                    {
                        text.MaxTextWidth = text.Width * 0.8;
                    }

                    maxTextWidth = System.Math.Max(maxTextWidth, text.MaxTextWidth);
                }
            }

            itemsControl.MaxWidth = maxTextWidth;
            itemsControl.ItemsSource = items;
        }

        public MessageWindow(IEnumerable<(string text, System.Windows.Media.Color color)> messages, string title, MessageWindowPicture picture, MessageWindowButtons buttons, MessageWindowResult preselection)
            : this(MessageWindowItem.Create(messages), title, picture, buttons, preselection)
        { }

        public MessageWindow(IEnumerable<string> messages, string title, MessageWindowPicture picture, MessageWindowButtons buttons, MessageWindowResult preselection)
            : this(MessageWindowItem.Create(messages), title, picture, buttons, preselection)
        { }

        public MessageWindow(string message, string title, MessageWindowPicture picture, MessageWindowButtons buttons, MessageWindowResult preselection)
            : this(new[] { message }, title, picture, buttons, preselection)
        { }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// All five buttons share this handler, so each button's Tag must hold its
        /// MessageWindowResult. That value is copied to Result before closing so that ShowMessage
        /// can read it.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            Result = (MessageWindowResult)(sender as RoundButton).Tag;
            Close();
        }

        public static MessageWindowResult ShowMessage(IEnumerable<string> messages, string title, MessageWindowPicture picture, MessageWindowButtons buttons, MessageWindowResult preselection)
        {
            var window = new MessageWindow(messages, title, picture, buttons, preselection);
            MainWindow.ExecuteModal(window);
            return window.Result;
        }

        public static MessageWindowResult ShowMessage(string message, string title, MessageWindowPicture picture, MessageWindowButtons buttons, MessageWindowResult preselection)
        {
            return ShowMessage(new[] { message }, title, picture, buttons, preselection);
        }

        /// <summary>
        /// exception must not be null, because its Message is read before any check. Messages come
        /// outermost first, one per nested exception, and the notices from every ErrorInfo level
        /// are gathered in the same order.
        /// </summary>
        public static void ShowException(string title, System.Exception exception)
        {
            var messages = new List<string>();
            var notices = new List<string>();

            do
            {
                messages.Add(exception.Message.Trim());

                if(exception is ErrorInfo)
                {
                    System.Array.ForEach((exception as ErrorInfo).Notices, i => notices.Add(i.Trim()));
                }

                exception = exception.InnerException;
            }
            while (exception != null);

            // Each list gets bullets only when it has more than one entry, so a lone message or
            // notice shows bare.
            if (messages.Count > 1)
            {
                for (int i = 0; i < messages.Count; i++)
                {
                    messages[i] = "• " + messages[i];
                }
            }

            if (notices.Count > 1)
            {
                for (int i = 0; i < notices.Count; i++)
                {
                    notices[i] = "• " + notices[i];
                }
            }

            // An empty entry separates the messages from the notices. For an outer error A, an
            // inner error B and one notice N, the list is • A, • B, an empty line, N.
            if (notices.Count > 0)
            {
                messages.Add(string.Empty);
                messages.AddRange(notices);
            }

            ShowMessage(messages, title, MessageWindowPicture.Error, MessageWindowButtons.Ok, MessageWindowResult.Ok);
        }
    }
}
