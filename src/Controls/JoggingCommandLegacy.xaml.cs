/*
 * Jogs the item of the enclosing TargetOperation while a direction button is held. Pressing
 * enqueues a control write with a jog flag, and releasing enqueues one without it. Button width
 * and captions follow the control's width.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melbevex.Controls
{
	/// <summary>
	/// Interaction logic for JoggingCommandLegacy.xaml
	/// </summary>
	public partial class JoggingCommandLegacy : UserControl, ILocalizable
	{
		public JoggingCommandLegacy()
		{
			InitializeComponent();
			Localizer.SubscribeCultureChange(this, true);
		}

		#region ILocalizable implementation

		public void OnCultureChange()
		{
			roundButtonNegative.Caption = Localizer.GetString(("Negative", "Negativ"));
			roundButtonNegative.ToolTip = Localizer.GetString(("Jogging in the negative direction", "In die negative Richtung joggen"));
			roundButtonPositive.Caption = Localizer.GetString(("Positive", "Positiv"));
			roundButtonPositive.ToolTip = Localizer.GetString(("Jogging in the positive direction", "In die positive Richtung joggen"));
		}

		#endregion

		#region Event handling

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			Boolean wide;

			// When VisualUtils reports the width crossing 330, the buttons become 140 wide and
			// show captions. Below that they shrink to 80 and hide captions.
			if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 330, out wide))
			{
				roundButtonNegative.Width = roundButtonPositive.Width = wide ? 140 : 80;
				roundButtonNegative.IsCaptionVisible = roundButtonPositive.IsCaptionVisible = wide;
			}
		}

		private void OnButtonDownNegative(Object sender, MouseButtonEventArgs e)
		{
			// Needs a TargetOperation and a ControlPanel among the logical ancestors, and the
			// panel's general-commands box must hold a GeneralCommands. Its Gpe flags are merged
			// into each write this control sends, and FastStop goes into both flag arguments.
			new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null,
				BksControlFlags.FastStop, BksControlFlags.JogNegative | BksControlFlags.FastStop | (this.FindLogicalParent<ControlPanel>().collapsibleBoxGeneralCommands.Content as GeneralCommands).Gpe).Enqueue();
		}

		private void OnButtonDownPositive(Object sender, MouseButtonEventArgs e)
		{
			new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null,
				BksControlFlags.FastStop, BksControlFlags.JogPositive | BksControlFlags.FastStop | (this.FindLogicalParent<ControlPanel>().collapsibleBoxGeneralCommands.Content as GeneralCommands).Gpe).Enqueue();
		}

		private void OnButtonUp(Object sender, MouseButtonEventArgs e)
		{
			// The release write passes a single flag set, FastStop plus Gpe, with no jog bit, so
			// the jog requested on press is dropped.
			new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null,
				BksControlFlags.FastStop | (this.FindLogicalParent<ControlPanel>().collapsibleBoxGeneralCommands.Content as GeneralCommands).Gpe).Enqueue();
		}

		#endregion
	}
}
