using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    /// <summary>
    /// Lookless wrapper around a templated TextBox for filter input; the template must contain
    /// exactly one TextBox and one Button (which clears the input) or OnApplyTemplate throws.
    /// </summary>
    public class SearchBox : Control
    {
        /// <summary>
        /// Read-only to callers; copied from the inner TextBox and never null.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            DependencyProperty.Register("Input", typeof(string), typeof(SearchBox), new PropertyMetadata(string.Empty));

        public string Input { get => (string)GetValue(InputProperty); private set => SetValue(InputProperty, value); }

        /// <summary>
        /// Raised after Input has been updated, by typing and by Clear.
        /// </summary>
        public event EventHandler<EventArgs> InputChanged;

        private TextBox core;

        /// <summary>
        /// Style is loaded and the template applied here, so the inner TextBox exists before the
        /// constructor returns.
        /// </summary>
        public SearchBox()
        {
            Style = (Style)((ResourceDictionary)Application.LoadComponent(new Uri(
                "/Melbevex;component/Controls/SearchBox.xaml", UriKind.Relative)))[typeof(SearchBox)];
            ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            core = this.FindVisualChildren<TextBox>().Single();
            core.TextChanged += OnTextChanged;
            this.FindVisualChildren<Button>().Single().Click += (sender, e) => Clear();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Input = core.Text;
            InputChanged?.Invoke(this, new EventArgs());
            // Marked handled so the routed TextChanged from the inner box does not bubble further.
            e.Handled = true;
        }

        /// <summary>
        /// Empties the input; InputChanged follows only if there was any.
        /// </summary>
        public void Clear()
        {
            core.Clear();
        }
    }
}
