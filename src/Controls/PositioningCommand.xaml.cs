/*
 * Issues an absolute or relative positioning move at a chosen velocity. OnModuleChange resets the
 * limits and inputs, then loads the min/max position and velocity limits from the module's
 * parameters. Each limit update moves out-of-range input onto the new limit and re-syncs the
 * matching slider. Text changes are parsed into the nullable in* fields, with highlighting and
 * Move-button enabling; slider changes map a 0–100 percent value onto the limits and write text
 * back. The Move click scales the inputs by 1000 into integers and enqueues a BKS write-control
 * task.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Selvinex;
using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex.Controls
{
    public partial class PositioningCommand : UserControl, ILocalizable, IModuleItemControl
    {
        public PositioningCommand()
        {
            InitializeComponent();
            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            textBlockAbsolute.Text = Localizer.GetString(("Absolute", "Absolut"));
            textBlockRelative.Text = Localizer.GetString(("Relative", "Relativ"));
            textBlockPositionAbsolute.Text = Localizer.GetString(("Position [mm]", "Position [mm]"));
            textBlockPositionRelative.Text = Localizer.GetString(("Displacement [mm]", "Strecke [mm]"));
            textBlockVelocity.Text = Localizer.GetString(("Velocity [mm/s]", "Geschwindigkeit [mm/s]"));
            textEditPositionAbsolute.HintEmpty = textEditPositionRelative.HintEmpty = textEditVelocity.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
            roundButtonMove.Caption = Localizer.GetString(("Move", "Bewegen"));
            roundButtonMove.ToolTip = Localizer.GetString(("Execute positioning move", "Positionsfahrt ausführen"));
        }

        public void OnModuleChange(ModuleItem item)
        {
            // All limits go back to zero first. A parameter that is missing or lacks valid data
            // leaves its limit at 0, and any max not greater than its min makes the slider sync
            // below skip that pair.
            minposabs = minposrel = maxpos = minvel = maxvel = 0;
            radioBoxAbsolute.IsChecked = true;
            textEditPositionAbsolute.Text = textEditPositionRelative.Text = textEditVelocity.Text = 0.ToString();

            // The order matters: max_pos must run after min_pos has already been handled, because
            // max_pos also derives the relative lower bound as -maxpos.
            UpdateParameterValue(item.Parameters, BksParameterCode.min_pos);
            UpdateParameterValue(item.Parameters, BksParameterCode.max_pos);
            UpdateParameterValue(item.Parameters, BksParameterCode.min_vel);
            UpdateParameterValue(item.Parameters, BksParameterCode.max_vel);
            // The handler ignores its arguments. Calling it directly applies the visibility for
            // the Absolute option that was just forced on.
            OnRadioBoxStateChanged(null, null);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Edits and sliders switch between 100 and 40 wide at the 250 threshold. The Move
            // button uses a separate 210 threshold and hides its caption when narrow.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 250, out bool wide))
            {
                textEditPositionAbsolute.Width = rangeSliderPositionAbsolute.Width = textEditPositionRelative.Width = rangeSliderPositionRelative.Width = textEditVelocity.Width = rangeSliderVelocity.Width = wide ? 100 : 40;
            }
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 210, out wide))
            {
                roundButtonMove.Width = wide ? 140 : 80;
                roundButtonMove.IsCaptionVisible = wide;
            }
        }

        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            // This makes XAML bindings in the control resolve against the control's own
            // properties.
            DataContext = this;
        }

        private void OnRadioBoxStateChanged(object sender, EventArgs e)
        {
            uniformGridPositionAbsolute.Visibility = radioBoxAbsolute.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            uniformGridPositionRelative.Visibility = radioBoxRelative.IsChecked ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnTextEditTextChanged(object sender, EventArgs e)
        {
            double? value;
            // A plain number is tried first. Any other text goes to expression evaluation, and any
            // exception there turns into null, which stands for invalid input.
            if (double.TryParse((sender as TextEdit).Text, out double number))
            {
                value = number;
            }
            else
            {
                try
                {
                    value = Utils.ComputeExpression((sender as TextEdit).Text);
                }
                catch
                {
                    value = null;
                }
            }

            if (sender == textEditPositionAbsolute)
            {
                inposabs = value;
                // The edit is highlighted when it is empty, invalid, or outside [minposabs,
                // maxpos].
                textEditPositionAbsolute.IsHighlighted = !inposabs.HasValue || !Utils.IsInRange(inposabs.Value, minposabs, maxpos);
            }
            else if (sender == textEditPositionRelative)
            {
                inposrel = value;
                // The relative range is symmetric: minposrel is -maxpos, so a maxpos of 200 allows
                // displacements from -200 to 200.
                textEditPositionRelative.IsHighlighted = !inposrel.HasValue || !Utils.IsInRange(inposrel.Value, minposrel, maxpos);
            }
            else if (sender == textEditVelocity)
            {
                invel = value;
                textEditVelocity.IsHighlighted = !invel.HasValue || !Utils.IsInRange(invel.Value, minvel, maxvel);
            }

            // Enabling depends only on whether the selected mode's position and the velocity
            // parsed, not on the range highlighting.
            roundButtonMove.IsEnabled = (radioBoxAbsolute.IsChecked && inposabs.HasValue || radioBoxRelative.IsChecked && inposrel.HasValue) && invel.HasValue;
        }

        private void OnTextEditLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Converts the value to a slider percentage. For example, with min 0, max 200 and
            // input 50: (50-0)*100/200 = 25. The max > min guard prevents division by zero or by a
            // negative span.
            if (sender == textEditPositionAbsolute && maxpos > minposabs && inposabs.HasValue)
            {
                rangeSliderPositionAbsolute.AcceptValueSilently((inposabs.Value - minposabs) * 100 / (maxpos - minposabs));
            }
            else if (sender == textEditPositionRelative && maxpos > minposrel && inposrel.HasValue)
            {
                rangeSliderPositionRelative.AcceptValueSilently((inposrel.Value - minposrel) * 100 / (maxpos - minposrel));
            }
            else if (sender == textEditVelocity && maxvel > minvel && invel.HasValue)
            {
                rangeSliderVelocity.AcceptValueSilently((invel.Value - minvel) * 100 / (maxvel - minvel));
            }
        }

        private void OnRangeSliderValueChanged(object sender, EventArgs e)
        {
            // Converts the slider percentage back to a value. With min -100, max 100 and slider
            // 37.4: -100 + 200*0.374 = -25.2, which rounds to -25. Math.Round rounds halves to
            // even. The end stops write the exact limits, because rounding would lose fractional
            // limits such as 12.345.
            if (sender == rangeSliderPositionAbsolute && maxpos > minposabs)
            {
                if (rangeSliderPositionAbsolute.HasMinimumValue)
                {
                    textEditPositionAbsolute.Text = minposabs.ToString();
                }
                else if (rangeSliderPositionAbsolute.HasMaximumValue)
                {
                    textEditPositionAbsolute.Text = maxpos.ToString();
                }
                else
                {
                    textEditPositionAbsolute.Text = Utils.AdjustToRange(Math.Round(minposabs + (maxpos - minposabs) * rangeSliderPositionAbsolute.Value / 100), minposabs, maxpos).ToString();
                }
            }
            else if (sender == rangeSliderPositionRelative && maxpos > minposrel)
            {
                if (rangeSliderPositionRelative.HasMinimumValue)
                {
                    textEditPositionRelative.Text = minposrel.ToString();
                }
                else if (rangeSliderPositionRelative.HasMaximumValue)
                {
                    textEditPositionRelative.Text = maxpos.ToString();
                }
                else
                {
                    textEditPositionRelative.Text = Utils.AdjustToRange(Math.Round(minposrel + (maxpos - minposrel) * rangeSliderPositionRelative.Value / 100), minposrel, maxpos).ToString();
                }
            }
            else if (sender == rangeSliderVelocity && maxvel > minvel)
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
                    textEditVelocity.Text = Utils.AdjustToRange(Math.Round(minvel + (maxvel - minvel) * rangeSliderVelocity.Value / 100), minvel, maxvel).ToString();
                }
            }
        }

        /// <summary>
        /// Re-running the sync on a press writes the slider's current value into the text even when
        /// the value itself does not change.
        /// </summary>
        private void OnRangeSliderPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnRangeSliderValueChanged(sender, e);
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            // Position stays null when the selected edit holds invalid input, and then no task is
            // sent. A disabled edit, or neither option checked, sends 0 instead.
            int? position = default(int?);
            if (radioBoxAbsolute.IsChecked && textEditPositionAbsolute.IsEnabled)
            {
                // The value is multiplied by 1000 and truncated toward zero by the int cast:
                // 12.3456 becomes 12345.
                if (inposabs.HasValue) position = (int)(inposabs * 1000);
            }
            else if (radioBoxRelative.IsChecked && textEditPositionRelative.IsEnabled)
            {
                if (inposrel.HasValue) position = (int)(inposrel * 1000);
            }
            else
            {
                position = 0;
            }

            int? velocity = default(int?);
            if (textEditVelocity.IsEnabled)
            {
                if (invel.HasValue) velocity = (int)(invel * 1000);
            }
            else
            {
                velocity = 0;
            }

            if (position.HasValue && velocity.HasValue)
            {
                // Requires this control to sit inside a TargetOperation, which supplies the module
                // item, and a ControlPanel whose general-commands box holds a GeneralCommands,
                // which supplies the Gpe flags. The two flag sets are FastStop, then Halt combined
                // with Gpe and the profile mode chosen by the option buttons.
                new BksTaskWriteControl(VisualUtils.FindLogicalParent<TargetOperation>(this).Item, position, velocity, null, new[] { BksControlFlags.FastStop, BksControlFlags.Halt | (VisualUtils.FindLogicalParent<ControlPanel>(this).collapsibleBoxGeneralCommands.Content as GeneralCommands).Gpe | (radioBoxRelative.IsChecked ? BksControlFlags.UseProfileRelative : BksControlFlags.UseProfileAbsolute) }).Enqueue();
            }
        }

        /// <summary>
        /// Only the first parameter with a matching code is used. If none matches, the limit keeps
        /// its previous value.
        /// </summary>
        private void UpdateParameterValue(System.Collections.Generic.IEnumerable<AdiParameter> parameters, BksParameterCode code)
        {
            foreach (var parameter in parameters)
            {
                if (parameter.Descriptor.Code == code)
                {
                    UpdateParameterValue(parameter);
                    break;
                }
            }
        }

        public void UpdateParameterValue(AdiParameter parameter)
        {
            if (parameter.Descriptor.Code == BksParameterCode.min_pos && parameter.HasValidData)
            {
                // Adding 0.0005 before rounding to 3 decimals pulls the minimum up onto the
                // 3-decimal grid used by the ×1000 conversion: 1.2341 becomes 1.2346, which rounds
                // to 1.235.
                minposabs = Math.Round(parameter.GetValue() + 0.0005, 3);
                // Empty or too-low input is replaced by the new minimum. Otherwise the text
                // handler is re-run by hand so the highlighting and the Move button reflect the
                // new limit.
                if (!inposabs.HasValue || inposabs < minposabs)
                {
                    textEditPositionAbsolute.Text = minposabs.ToString();
                }
                else
                {
                    OnTextEditTextChanged(textEditPositionAbsolute, null);
                }

                // Re-syncs the slider with the new span.
                OnTextEditLostKeyboardFocus(textEditPositionAbsolute, null);
            }
            else if (parameter.Descriptor.Code == BksParameterCode.max_pos && parameter.HasValidData)
            {
                // Subtracting 0.0005 pulls the maximum down inside the limit: 5.6789 becomes
                // 5.6784, which rounds to 5.678.
                maxpos = Math.Round(parameter.GetValue() - 0.0005, 3);
                if (!inposabs.HasValue || inposabs > maxpos)
                {
                    textEditPositionAbsolute.Text = maxpos.ToString();
                }
                else
                {
                    OnTextEditTextChanged(textEditPositionAbsolute, null);
                }

                OnTextEditLostKeyboardFocus(textEditPositionAbsolute, null);

                // A new maximum also moves the relative bounds, so the relative edit is re-checked
                // here. A min_pos update never affects it.
                minposrel = -maxpos;
                if (!inposrel.HasValue || inposrel > maxpos)
                {
                    textEditPositionRelative.Text = maxpos.ToString();
                }
                else if (!inposrel.HasValue || inposrel < minposrel)
                {
                    textEditPositionRelative.Text = minposrel.ToString();
                }
                else
                {
                    OnTextEditTextChanged(textEditPositionRelative, null);
                }

                OnTextEditLostKeyboardFocus(textEditPositionRelative, null);
            }
            else if (parameter.Descriptor.Code == BksParameterCode.min_vel && parameter.HasValidData)
            {
                minvel = Math.Round(parameter.GetValue() + 0.0005, 3);
                if (!invel.HasValue || invel < minvel)
                {
                    textEditVelocity.Text = minvel.ToString();
                }
                else
                {
                    OnTextEditTextChanged(textEditVelocity, null);
                }

                OnTextEditLostKeyboardFocus(textEditVelocity, null);
            }
            else if (parameter.Descriptor.Code == BksParameterCode.max_vel && parameter.HasValidData)
            {
                maxvel = Math.Round(parameter.GetValue() - 0.0005, 3);
                if (!invel.HasValue || invel > maxvel)
                {
                    textEditVelocity.Text = maxvel.ToString();
                }
                else
                {
                    OnTextEditTextChanged(textEditVelocity, null);
                }

                OnTextEditLostKeyboardFocus(textEditVelocity, null);
            }
        }

        /// <summary>
        /// Limits are in the same units as the text edits and are 0 after OnModuleChange until a
        /// valid parameter arrives.
        /// </summary>
        private double minposabs, minposrel, maxpos, minvel, maxvel;
        /// <summary>
        /// Null means the matching edit holds text that could not be parsed.
        /// </summary>
        private double? inposabs, inposrel, invel;
    }
}
