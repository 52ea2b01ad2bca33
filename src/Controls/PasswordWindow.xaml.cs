/*
 * A modal password prompt that keeps the accept button enabled only while the entered text is at
 * least the minimum length. The text is mirrored into Password on each change, and EnterPassword
 * returns it when the dialog is accepted.
 */
using Selvinex.Common;
using System;
using System.Windows;
using System.Windows.Input;

namespace Melbevex.Controls
{
    public partial class PasswordWindow : ZoomableWindow
    {
        private readonly byte minimum;
        public string Password { get; private set; }

        private PasswordWindow(string title, byte minimum, byte maximum)
        {
            this.InitializeComponent();
            Owner = MainWindow.Current;
            ZoomRatio = MainWindow.Current.ZoomRatio;
            Title = title;
            textBlock.Text = Localizer.GetString(Localizer.TEXT_LABEL_PASSWORD);
            roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
            roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
            passwordField.MaxCharacters = maximum;
            Password = string.Empty;
            // A minimum of 0 enables the button at once, so an empty password can be accepted.
            roundButtonOk.IsEnabled = (this.minimum = minimum) == 0;
            Loaded += delegate
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }

        /// <summary>
        /// The assignment stores the text in Password before its length is checked against the
        /// minimum.
        /// </summary>
        private void OnPasswordFieldInputChanged(object sender, EventArgs e) => roundButtonOk.IsEnabled = (Password = passwordField.Input).Length >= minimum;
        private void OnButtonClickOk(object sender, RoutedEventArgs e) => DialogResult = true;

        public static bool EnterPassword(string title, byte minimum, byte maximum, out string result)
        {
            result = null;
            var passwordWindow = new PasswordWindow(title, minimum, maximum);
            if (MainWindow.ExecuteModal(passwordWindow))
                result = passwordWindow.Password;
            // Password starts empty, so accepting without typing returns "" and true, while a
            // cancel returns null and false.
            return result != null;
        }

        /// <summary>
        /// Uses a minimum of 0 and a maximum of 16 characters.
        /// </summary>
        public static bool EnterPassword(string title, out string password) => EnterPassword(title, 0, 16, out password);
    }
}
