/*
 * A GridSplitter that shows its focus visual only when focus came from the keyboard.
 * IsFocusVisible is raised when keyboard focus arrives while Tab or an arrow key is held down, and
 * it is cleared whenever focus leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melbevex.Controls
{
    /// <summary>
    ///  Accessible custom splitter implementation.
    /// </summary>
    public partial class HorizontalSplitter : GridSplitter
    {
        /// <summary>
        /// Drives the focus visual. With no metadata it defaults to false, so a splitter that has
        /// not been reached by keyboard shows no focus.
        /// </summary>
        public static readonly DependencyProperty IsFocusVisibleProperty = DependencyProperty.Register("IsFocusVisible", typeof(bool), typeof(HorizontalSplitter));

        public bool IsFocusVisible
        {
            get
            {
                return (bool)GetValue(IsFocusVisibleProperty);
            }
            set
            {
                SetValue(IsFocusVisibleProperty, value);
            }
        }

        public HorizontalSplitter()
        {
            InitializeComponent();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Key state is read at the moment focus arrives. A click with none of these five keys
            // down leaves the flag unchanged.
            if (Keyboard.IsKeyDown(Key.Tab) || Keyboard.IsKeyDown(Key.Left) || Keyboard.IsKeyDown(Key.Right) || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Down))
                IsFocusVisible = true;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            IsFocusVisible = false;
        }
    }
}
