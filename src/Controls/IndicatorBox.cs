/*
 * Defines a user control with four dependency properties, a string Caption and the bool flags
 * Relevance, Switch and Warning, that bindings and styles can set. Each CLR property only reads or
 * writes its dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class IndicatorBox : UserControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(
                "Caption", typeof(string), typeof(IndicatorBox));

        /// <summary>
        /// Relevance defaults to true through its metadata, while Switch and Warning default to
        /// false and Caption to null.
        /// </summary>
        public static readonly DependencyProperty RelevanceProperty =
            DependencyProperty.Register(
                "Relevance", typeof(bool), typeof(IndicatorBox),
                new PropertyMetadata(true));

        public static readonly DependencyProperty SwitchProperty =
            DependencyProperty.Register(
                "Switch", typeof(bool), typeof(IndicatorBox));

        public static readonly DependencyProperty WarningProperty =
            DependencyProperty.Register(
                "Warning", typeof(bool), typeof(IndicatorBox));

        /// <summary>
        /// The wrappers only call GetValue and SetValue, because WPF bindings and XAML write the
        /// dependency property directly and skip any extra code here.
        /// </summary>
        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public bool Relevance
        {
            get => (bool)GetValue(RelevanceProperty);
            set => SetValue(RelevanceProperty, value);
        }

        public bool Switch
        {
            get => (bool)GetValue(SwitchProperty);
            set => SetValue(SwitchProperty, value);
        }

        public bool Warning
        {
            get => (bool)GetValue(WarningProperty);
            set => SetValue(WarningProperty, value);
        }

        public IndicatorBox()
        {
            InitializeComponent();
        }
    }
}
