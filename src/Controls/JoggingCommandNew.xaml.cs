/*
 * Jogs the enclosing TargetOperation's item at a typed velocity. The text box and a percentage
 * slider are kept in step between bounds read from the module's min_vel and max_grp_vel
 * parameters. Parameter updates re-check or replace the input. Pressing a direction button
 * enqueues a jog write, and releasing enqueues one without jog bits.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex.Controls
{
	/// <summary>
	/// Interaction logic for JoggingCommandNew.xaml
	/// </summary>
	public partial class JoggingCommandNew : UserControl, ILocalizable, IModuleItemControl
	{
		/// <summary>
		/// The bounds stay 0 until the matching parameter arrives with valid data. invel is null
		/// when the text neither parses as a number nor evaluates as an expression.
		/// </summary>
		private Double minvel, maxvel;
		private Double? invel;

		public JoggingCommandNew()
		{
			InitializeComponent();
			Localizer.SubscribeCultureChange(this, true);
		}

		#region ILocalizable implementation

		public void OnCultureChange()
		{
			textBlockVelocity.Text = Localizer.GetString(("Velocity [mm/s]", "Geschwindigkeit [mm/s]"));
			textEditVelocity.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
			roundButtonNegative.Caption = Localizer.GetString(("Negative", "Negativ"));
			roundButtonNegative.ToolTip = Localizer.GetString(("Jogging in the negative direction", "In die negative Richtung joggen"));
			roundButtonPositive.Caption = Localizer.GetString(("Positive", "Positiv"));
			roundButtonPositive.ToolTip = Localizer.GetString(("Jogging in the positive direction", "In die positive Richtung joggen"));
		}

		#endregion

		#region IModuleItemControl implementation

		public void OnModuleChange(ModuleItem item)
		{
			// Bounds and text are reset to 0 before min_vel and then max_grp_vel are loaded. After
			// min_vel loads, maxvel is still 0, so slider sync waits for the second lookup.
			minvel = maxvel = 0;

			textEditVelocity.Text = 0.ToString();
			UpdateParameterValue(item.Parameters, BksParameterCode.min_vel);
			UpdateParameterValue(item.Parameters, BksParameterCode.max_grp_vel);
		}

		#endregion

		#region Event handling

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			Boolean wide;

			if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 250, out wide))
			{
				textEditVelocity.Width = rangeSliderVelocity.Width = wide ? 100 : 40;
			}

			if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 330, out wide))
			{
				roundButtonNegative.Width = roundButtonPositive.Width = wide ? 140 : 80;
				roundButtonNegative.IsCaptionVisible = roundButtonPositive.IsCaptionVisible = wide;
			}
		}

		private void OnTextEditTextChanged(Object sender, EventArgs e)
		{
			Double n;
			Double? input;

			if (!Double.TryParse((sender as TextEdit).Text, out n))
			{
				try
				{
					input = Utils.ComputeExpression((sender as TextEdit).Text);
				}
				catch
				{
					input = null;
				}
			}
			else
			{
				input = n;
			}

			if (sender == textEditVelocity)
			{
				this.invel = input;
				// The box is highlighted when the input is missing or outside the bounds. The
				// buttons depend only on whether a value was parsed.
				textEditVelocity.IsHighlighted = !this.invel.HasValue || !Utils.IsInRange(this.invel.Value, minvel, maxvel);
			}

			roundButtonNegative.IsEnabled = roundButtonPositive.IsEnabled = this.invel.HasValue;
		}

		private void OnTextEditLostKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e)
		{
			if (sender == textEditVelocity && maxvel > minvel && invel.HasValue)
			{
				// Maps the velocity to a 0..100 slider position. With minvel 1, maxvel 101 and
				// invel 51, this gives 50. The maxvel > minvel check avoids division by zero while
				// the bounds are unset.
				rangeSliderVelocity.AcceptValueSilently((invel.Value - minvel) * 100 / (maxvel - minvel));
			}
		}

		private void OnRangeSliderValueChanged(Object sender, EventArgs e)
		{
			if (sender == rangeSliderVelocity && maxvel > minvel)
			{
				if (rangeSliderVelocity.HasMinimumValue)
				{
					textEditVelocity.Text = minvel.ToString();
				}
				else if (rangeSliderVelocity.HasMaximumValue)
				{
					textEditVelocity.Text = maxvel.ToString();
				}
				else
				{
					// Inverse mapping, rounded to whole units: with minvel 1, maxvel 101 and
					// slider 25, the text becomes 26. The end positions write the exact, possibly
					// fractional, bounds.
					textEditVelocity.Text = Utils.AdjustToRange(Math.Round(minvel + (maxvel - minvel) * rangeSliderVelocity.Value / 100), minvel, maxvel).ToString();
				}
			}
		}

		private void OnRangeSliderPreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
		{
			// A press on the slider writes its current position into the box even when the value
			// does not change.
			OnRangeSliderValueChanged(sender, e);
		}

		private void OnButtonDown(Object sender, MouseButtonEventArgs e)
		{
			BksControlFlags direction = sender == roundButtonNegative ? BksControlFlags.JogNegative : BksControlFlags.JogPositive;
			Int32? vel;

			if (textEditVelocity.IsEnabled)
			{
				// The velocity is scaled by 1000 and truncated by the Int32 cast, so 12.5 gives
				// 12500. A null input sends no velocity, and a disabled box sends 0.
				vel = this.invel.HasValue ? (Int32?)(this.invel * 1000) : null;
			}
			else
			{
				vel = 0;
			}

			new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, vel, null,
				BksControlFlags.FastStop, BksControlFlags.FastStop | direction | (this.FindLogicalParent<ControlPanel>().collapsibleBoxGeneralCommands.Content as GeneralCommands).Gpe).Enqueue();
		}

		private void OnButtonUp(Object sender, MouseButtonEventArgs e)
		{
			new BksTaskWriteControl(this.FindLogicalParent<TargetOperation>().Item, null, null, null,
				BksControlFlags.FastStop | (this.FindLogicalParent<ControlPanel>().collapsibleBoxGeneralCommands.Content as GeneralCommands).Gpe).Enqueue();
		}

		private void UpdateParameterValue(IEnumerable<AdiParameter> parameters, BksParameterCode code)
		{
			foreach (AdiParameter parameter in parameters)
			{
				if (parameter.Descriptor.Code == code)
				{
					// Only the first parameter with the code is applied.
					UpdateParameterValue(parameter); break;
				}
			}
		}

		public void UpdateParameterValue(AdiParameter parameter)
		{
			if (parameter.Descriptor.Code == BksParameterCode.min_vel && parameter.HasValidData)
			{
				// Adding 0.0005 before rounding to three decimals pushes the minimum up, so 2.3441
				// gives 2.345. max_grp_vel below is pushed down the same way.
				minvel = Math.Round(parameter.GetValue() + 0.0005, 3);

				// An input still within the new bound is only re-checked; otherwise the box is set
				// to the bound. The slider is re-synced afterwards.
				if (invel != null && !(invel < minvel))
				{
					OnTextEditTextChanged(textEditVelocity, null);
				}
				else
				{
					textEditVelocity.Text = minvel.ToString();
				}

				OnTextEditLostKeyboardFocus(textEditVelocity, null);
			}
			else if (parameter.Descriptor.Code == BksParameterCode.max_grp_vel && parameter.HasValidData)
			{
				maxvel = Math.Round(parameter.GetValue() - 0.0005, 3);

				if (invel != null && !(invel > maxvel))
				{
					OnTextEditTextChanged(textEditVelocity, null);
				}
				else
				{
					textEditVelocity.Text = maxvel.ToString();
				}

				OnTextEditLostKeyboardFocus(textEditVelocity, null);
			}
		}

		#endregion
	}
}
