/*
 * Wraps a radio button behind Caption, GroupName and IsChecked dependency properties and re-raises
 * its check changes as StateChanged. A focus cue, IsFocusVisible, is shown only when focus arrives
 * while Tab or an arrow key is held, so focus gained by mouse shows no cue. Any loss of keyboard
 * focus clears the cue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melbevex.Controls
{
    public partial class RadioBox : UserControl
    {
        public RadioBox()
        {
            InitializeComponent();
        }

        public string Caption { get { return (string)GetValue(CaptionProperty); } set { SetValue(CaptionProperty, value); } }
        public string GroupName { get { return (string)GetValue(GroupNameProperty); } set { SetValue(GroupNameProperty, value); } }
        public bool IsChecked { get { return (bool)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
        public bool IsFocusVisible { get { return (bool)GetValue(IsFocusVisibleProperty); } private set { SetValue(IsFocusVisibleProperty, value); } }

        public event EventHandler<EventArgs> StateChanged;

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Checks which keys are held at the moment focus arrives. This separates keyboard
            // navigation from clicks.
            if (Keyboard.IsKeyDown(Key.Tab)
                || Keyboard.IsKeyDown(Key.Left) || Keyboard.IsKeyDown(Key.Right)
                || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Down))
            {
                IsFocusVisible = true;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            IsFocusVisible = false;
        }

        private void OnRadioButtonCheckChanged(object sender, RoutedEventArgs e)
        {
            // The event is raised with the RadioBox as sender, not the inner button.
            StateChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Caption and GroupName default to an empty string rather than null; IsChecked and
        /// IsFocusVisible start as false.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(RadioBox), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(RadioBox), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(RadioBox));
        public static readonly DependencyProperty IsFocusVisibleProperty = DependencyProperty.Register("IsFocusVisible", typeof(bool), typeof(RadioBox));
    }
}
