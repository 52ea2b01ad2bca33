using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Selvinex.Common;

namespace Melbevex.Controls
{
	/// <summary>
	/// Shows the dialog to enter a Modbus slave ID
	/// </summary>
	public partial class SlaveIdWindow : ZoomableWindow
	{
		public byte Input { get; private set; }

		/// <summary>
		/// The field starts with the current ID, so OK confirms it unchanged until the user types.
		/// </summary>
		public SlaveIdWindow(String title, byte slaveId)
		{
			InitializeComponent();

			this.Owner = MainWindow.Current;
			this.ZoomRatio = MainWindow.Current.ZoomRatio;
			this.Title = title;
			textBlock.Text = Localizer.GetString(("Slave ID ({0}..{1})", "Slave-ID ({0}..{1})"), RtuConnection.MIN_SLAVE_ID, RtuConnection.MAX_SLAVE_ID);
			roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
			roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
			textEdit.Text = slaveId.ToString(CultureInfo.InvariantCulture);
			this.SourceInitialized += (sender, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		#region Event handling

		private void OnTextChanged(Object sender, EventArgs e)
		{
			// Only whole numbers from MIN_SLAVE_ID to MAX_SLAVE_ID enable OK; 0 (broadcast) and
			// 248 and above are refused.
			if (byte.TryParse(textEdit.Text, NumberStyles.None, CultureInfo.InvariantCulture, out byte id)
				&& id >= RtuConnection.MIN_SLAVE_ID && id <= RtuConnection.MAX_SLAVE_ID)
			{
				this.Input = id; roundButtonOk.IsEnabled = true;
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
