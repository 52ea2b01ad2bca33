/*
 * Declares a user control with three dependency properties, Caption, Color and Switch. Each CLR
 * wrapper only reads or writes the WPF property store, and the markup part is built by
 * InitializeComponent.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melbevex.Controls
{
	/// <summary>
	/// Interaktionslogik für IndicatorRow.xaml
	/// </summary>
	public partial class IndicatorRow : UserControl
	{
		/// <summary>
		/// Caption defaults to the type's own name and Color to Cyan. Switch is registered without
		/// metadata, so it defaults to false.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(IndicatorRow), new PropertyMetadata(typeof(IndicatorRow).Name));
		public static readonly DependencyProperty ColorProperty   = DependencyProperty.Register("Color",   typeof(IndicatorRowColor), typeof(IndicatorRow), new PropertyMetadata(IndicatorRowColor.Cyan));
		public static readonly DependencyProperty SwitchProperty  = DependencyProperty.Register("Switch",  typeof(bool), typeof(IndicatorRow));

		public string Caption
		{
			get { return (string)GetValue(CaptionProperty); }
			set { SetValue(CaptionProperty, value); }
		}

		public IndicatorRowColor Color
		{
			get { return (IndicatorRowColor)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		public bool Switch
		{
			get { return (bool)GetValue(SwitchProperty); }
			set { SetValue(SwitchProperty, value); }
		}

		public IndicatorRow()
		{
			InitializeComponent();
		}
	}
}
