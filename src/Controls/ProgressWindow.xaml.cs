using System;
using System.Windows;
using Selvinex.Common;

namespace Melbevex.Controls
{
	/// <summary>
	/// Interaction logic for ProgressWindow.xaml
	/// </summary>
	public partial class ProgressWindow : ZoomableWindow
	{
		public string MessageCaption
		{
			get => (string)GetValue(MessageCaptionProperty);
			set => SetValue(MessageCaptionProperty, value);
		}

		public string ProgressCaption
		{
			get => (string)GetValue(ProgressCaptionProperty);
			set => SetValue(ProgressCaptionProperty, value);
		}

		//Dependency properties to allow the change of the text displayed in this window.
		public static readonly DependencyProperty MessageCaptionProperty = DependencyProperty.Register(nameof(MessageCaption), typeof(string), typeof(ProgressWindow));
		public static readonly DependencyProperty ProgressCaptionProperty = DependencyProperty.Register(nameof(ProgressCaption), typeof(string), typeof(ProgressWindow));

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="owner">Owner object to set position when it appears</param>
		/// <param name="title">Title text</param>
		/// <param name="warning">If not empty: corresponding warning text to show</param>
		public ProgressWindow(MainWindow owner, string title, string warning = null)
		{
			InitializeComponent();
			Owner = owner;
			// The owner must not be null. The dialog takes its zoom from the main window so both
			// appear at the same scale.
			ZoomRatio = owner.ZoomRatio;
			textBlockTitle.Text = Title = title;
			MessageCaption = Localizer.GetString(("Please wait...", "Bitte warten..."));
			// The bar is indeterminate, so this caption is the only progress figure shown.
			ProgressCaption = "0%";
			// A whitespace-only warning counts as none and collapses the warning line.
			if (String.IsNullOrWhiteSpace(warning))
				stackPanelWarning.Visibility = Visibility.Collapsed;
			else
				textBlockWarning.Text = warning;
		}

		private void OnUserControlInitialized(object sender, EventArgs e)
		{
			DataContext = this;
		}
	}
}
