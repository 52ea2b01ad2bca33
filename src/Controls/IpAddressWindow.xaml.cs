/*
 * Asks for an IPv4 address in a dialog owned by the main window, using the main window's zoom
 * ratio. The OK button is enabled only while the text parses as a non-zero dotted address with
 * four parts. The last such address is exposed through Input.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Input;
using Selvinex.Common;

namespace Melbevex.Controls
{
	/// <summary>
	/// Zeigt den Dialog zur Eingabe einer IP-Adresse
	/// </summary>
	public partial class IpAddressWindow : ZoomableWindow
	{
		public IPAddress Input { get; private set; }

		public IpAddressWindow(String title)
		{			
			InitializeComponent();

			this.Owner = MainWindow.Current;
			this.ZoomRatio = MainWindow.Current.ZoomRatio;
			this.Title = title;
			textBlock.Text = Localizer.GetString(("IP address", "IP-Adresse"));
			roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CONNECT);
			roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
			// Once the window is initialized, focus moves to the next focusable element, so typing
			// can start at once.
			this.SourceInitialized += (sender, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		#region Event handling

		private void OnTextChanged(Object sender, EventArgs e)
		{
			IPAddress address = null;
			Boolean isValidIpAddress;

			if ((textEdit.Text.Split('.').Length == 4) && IPAddress.TryParse(textEdit.Text, out address))
			{
				isValidIpAddress = !address.Equals(new IPAddress(0));
			}
			else
			{
				isValidIpAddress = false;
			}

			if (isValidIpAddress)
			{
				this.Input = address; roundButtonOk.IsEnabled = true;
			}
			else
			{
				roundButtonOk.IsEnabled = false;
			}
		}

		private void OnButtonClickOk(Object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		#endregion
	}
}
