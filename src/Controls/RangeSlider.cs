using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    /// <summary>
    /// Lookless wrapper around a templated Slider that runs from 0 to 100 percent; the template
    /// must contain exactly one Slider or OnApplyTemplate throws.
    /// </summary>
    public class RangeSlider : Control
    {
        private const double MIN_VALUE = 0.0;
        private const double MAX_VALUE = 100.0;

        /// <summary>
        /// Read-only to callers; copied from the inner Slider, so it always lies within 0..100.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RangeSlider));

        public double Value { get => (double)GetValue(ValueProperty); private set => SetValue(ValueProperty, value); }

        /// <summary>
        /// True at the left end, where callers use their exact lower limit instead of a rounded
        /// one.
        /// </summary>
        public bool HasMinimumValue => Value <= MIN_VALUE;

        /// <summary>
        /// True at the right end, where callers use their exact upper limit.
        /// </summary>
        public bool HasMaximumValue => Value >= MAX_VALUE;

        /// <summary>
        /// Raised when the user moves the slider; AcceptValueSilently does not raise it.
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;

        private Slider core;
        private bool silent;

        /// <summary>
        /// Style is loaded and the template applied here, so the inner Slider exists before the
        /// constructor returns.
        /// </summary>
        public RangeSlider()
        {
            Style = (Style)((ResourceDictionary)Application.LoadComponent(new Uri(
                "/Melbevex;component/Controls/RangeSlider.xaml", UriKind.Relative)))[typeof(RangeSlider)];
            ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            core = this.FindVisualChildren<Slider>().Single();
            core.Minimum = MIN_VALUE;
            core.Maximum = MAX_VALUE;
            core.ValueChanged += OnValueChanged;
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Value = core.Value;
            if (!silent)
            {
                ValueChanged?.Invoke(this, new EventArgs());
            }
            // Marked handled so the routed ValueChanged of the inner slider does not bubble further.
            e.Handled = true;
        }

        /// <summary>
        /// Moves the slider to a value typed elsewhere without raising ValueChanged; the slider
        /// clamps it to 0..100.
        /// </summary>
        public void AcceptValueSilently(double value)
        {
            silent = true;
            try
            {
                core.Value = value;
            }
            finally
            {
                silent = false;
            }
        }
    }
}
