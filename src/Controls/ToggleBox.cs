/*
 * Wraps a single templated CheckBox with a caption, a checked flag and a keyboard focus cue. The
 * constructor loads the style from XAML and applies the template, which finds the inner box and
 * subscribes to it. Checking and unchecking both raise the same StateChanged event. The focus
 * handlers set IsFocusVisible only when focus came from Tab or an arrow key.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melbevex.Controls
{
    public class ToggleBox : Control
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(ToggleBox),
            new PropertyMetadata(string.Empty));

        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToggleBox));

        /// <summary>
        /// No code here reads or writes IsChecked; StateChanged comes from the inner CheckBox.
        /// </summary>
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        /// <summary>
        /// Raised for both checking and unchecking, with no state in the arguments, so handlers
        /// must read it themselves.
        /// </summary>
        public event EventHandler<EventArgs> StateChanged;

        public static readonly DependencyProperty IsFocusVisibleProperty =
            DependencyProperty.Register("IsFocusVisible", typeof(bool), typeof(ToggleBox));

        public bool IsFocusVisible
        {
            get => (bool)GetValue(IsFocusVisibleProperty);
            private set => SetValue(IsFocusVisibleProperty, value);
        }

        public ToggleBox()
        {
            // Uses the style keyed by this type and applies it at once, so the inner box is hooked
            // during construction.
            Style = (Style)((ResourceDictionary)Application.LoadComponent(new Uri(
                "/Melbevex;component/Controls/ToggleBox.xaml", UriKind.Relative)))[typeof(ToggleBox)];
            ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            // Single throws unless the template holds exactly one CheckBox; the reference stays
            // local because the handlers get it as sender.
            var core = VisualUtils.FindVisualChildren<CheckBox>(this).Single();
            core.Checked += OnChecked;
            core.Unchecked += OnUnchecked;
            core.GotKeyboardFocus += OnGotKeyboardFocus;
            core.LostKeyboardFocus += OnLostKeyboardFocus;
        }

        private void OnChecked(object sender, RoutedEventArgs e)
        {
            StateChanged?.Invoke(this, new EventArgs());
            // Marking it handled stops the inner box's routed event from bubbling past this
            // control.
            e.Handled = true;
        }

        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            StateChanged?.Invoke(this, new EventArgs());
            e.Handled = true;
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A held Tab or arrow key at the moment focus arrives marks keyboard navigation; a
            // mouse click leaves the cue hidden.
            if (Keyboard.IsKeyDown(Key.Tab)
                || Keyboard.IsKeyDown(Key.Left)
                || Keyboard.IsKeyDown(Key.Right)
                || Keyboard.IsKeyDown(Key.Up)
                || Keyboard.IsKeyDown(Key.Down))
            {
                IsFocusVisible = true;
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cleared on every focus loss, so the cue shows only again after another keyboard
            // entry.
            IsFocusVisible = false;
        }
    }
}
