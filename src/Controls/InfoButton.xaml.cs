using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selvinex.Common;

namespace Melbevex.Controls
{
	/// <summary>
	/// Interaktionslogik für InfoButton.xaml
	/// </summary>
	public partial class InfoButton : UserControl, ILocalizable
	{
		public InfoButton()
		{
			InitializeComponent();
			Localizer.SubscribeCultureChange(this, true);
		}

		#region ILocalizable implementation

		public void OnCultureChange()
		{
			this.ToolTip = Localizer.GetString(("Application information", "Anwendungsinformation"));
			menuItemProduct.Header = Utils.GetAppCaption();
			menuItemCopyright.Header = (Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>() ?? new AssemblyCopyrightAttribute(String.Empty)).Copyright;
			menuItemDescription.Header = Localizer.GetString(("Service software for electric grippers", "Service Software für elektrische Greifer"));
		}

		#endregion

		#region Event handling

		private void OnButtonClick(Object sender, RoutedEventArgs e)
		{
			VisualUtils.ShowContextMenu(this);
		}

		private void OnContextMenuMouseDown(Object sender, MouseButtonEventArgs e)
		{
			// Any mouse press inside the open menu closes it.
			contextMenu.IsOpen = false;
		}

		#endregion
	}
}
