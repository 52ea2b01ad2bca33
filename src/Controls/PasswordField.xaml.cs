/*
 * Wraps a PasswordBox and copies its password into the Input property on every change, then raises
 * InputChanged. Only the box-to-property direction appears here, so assigning Input in code does
 * not change the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class PasswordField : UserControl
    {
        public static readonly DependencyProperty InputProperty = DependencyProperty.Register("Input", typeof(string), typeof(PasswordField), new PropertyMetadata(string.Empty));
        /// <summary>
        /// A default of int.MaxValue means there is no practical length limit unless the host sets
        /// one.
        /// </summary>
        public static readonly DependencyProperty MaxCharactersProperty = DependencyProperty.Register("MaxCharacters", typeof(int), typeof(PasswordField), new PropertyMetadata(int.MaxValue));
        public static readonly DependencyProperty IsBorderVisibleProperty = DependencyProperty.Register("IsBorderVisible", typeof(bool), typeof(PasswordField), new PropertyMetadata(true));

        public string Input
        {
            get => (string)GetValue(InputProperty);
            set => SetValue(InputProperty, value);
        }
        public int MaxCharacters
        {
            get => (int)GetValue(MaxCharactersProperty);
            set => SetValue(MaxCharactersProperty, value);
        }
        public bool IsBorderVisible
        {
            get => (bool)GetValue(IsBorderVisibleProperty);
            set => SetValue(IsBorderVisibleProperty, value);
        }

        /// <summary>
        /// Raised after Input already holds the new password, so handlers can read it from the
        /// field.
        /// </summary>
        public event EventHandler<EventArgs> InputChanged;

        public PasswordField() => this.InitializeComponent();

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            Input = (sender as PasswordBox).Password;
            InputChanged?.Invoke(this, new EventArgs());
        }
    }
}
