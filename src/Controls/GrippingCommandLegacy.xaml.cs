/*
 * Drives a WPF panel for sending grip and release commands to a module, with a grip force, a
 * pre-positioning velocity and an optional expected workpiece position. OnModuleChange resets the
 * inputs, then reads the module's min/max parameters through UpdateParameterValue, which stores
 * the bounds and corrects the text fields. Each value can be typed or set with a 0–100 range
 * slider, and the text and slider handlers convert between the two using the stored bounds. Parsed
 * inputs live in nullable fields, which OnRoundButtonClick scales by 1000 to integers and enqueues
 * as a BksTaskWriteControl for the parent TargetOperation's item.
 */
using System.Windows;
using System.Windows.Input;
using Selvinex.Common;

using AdiParameter = Selvinex.BKS.AdiParameter;
using BksControlFlags = Selvinex.BKS.BksControlFlags;
using BksParameterCode = Selvinex.BKS.BksParameterCode;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaktionslogik für GrippingCommandLegacy.xaml
    /// </summary>
    public partial class GrippingCommandLegacy : ILocalizable, IModuleItemControl
    {
        /// <summary>
        /// Holds the path of the grip-direction picture. Only OnRadioBoxStateChanged sets it,
        /// through the private setter, and it is read through the DataContext that
        /// OnUserControlInitialized sets to this control.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(string), typeof(GrippingCommandLegacy));
        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            private set => SetValue(ImageSourceProperty, value);
        }
        public GrippingCommandLegacy()
        {
            InitializeComponent();

            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            textBlockGripOut.Text = Localizer.GetString(("Outer gripping", "Außen Greifen"));
            textBlockGripIn.Text = Localizer.GetString(("Inner gripping", "Innen Greifen"));
            textBlockForce.Text = Localizer.GetString(("Grip force [N]", "Greifkraft [N]"));
            textBlockVelocity.Text = Localizer.GetString(("Pre-positioning velocity [mm/s]", "Geschwindigkeit Vorpositionierung [mm/s]"));
            toggleBoxPosition.Caption = Localizer.GetString(("Expected workpiece positon [mm]", "Erwartete Werkstückposition [mm]"));
            textEditForce.HintEmpty = textEditVelocity.HintEmpty = textEditPosition.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
            roundButtonGrip.Caption = Localizer.GetString(("Grip", "Greifen"));
            roundButtonGrip.ToolTip = Localizer.GetString(("Grip workpiece", "Werkstück greifen"));
            roundButtonRelease.Caption = Localizer.GetString(("Release", "Freigeben"));
            roundButtonRelease.ToolTip = Localizer.GetString(("Release workpiece", "Werkstück freigeben"));
        }

        public void OnModuleChange(ModuleItem item)
        {
            // Zeroing all six bounds before the parameters are read means a bound the module does
            // not report stays 0. With max equal to min, the slider handlers skip that value.
            minforce = maxforce = minvel = maxvel = minpos = maxpos = 0;
            radioBoxGripOut.IsChecked = true;
            toggleBoxPosition.IsChecked = textEditVelocity.IsEnabled = rangeSliderVelocity.IsEnabled = textEditPosition.IsEnabled = rangeSliderPosition.IsEnabled = false; textEditForce.Text = textEditVelocity.Text = textEditPosition.Text = 0.ToString();

            // Each min is read before its max. If min force arrives as 5 while max is still 0, the
            // "0" text is raised to "5", but the slider is not moved until the max arrives and
            // makes max > min.
            UpdateParameterValue(item.Parameters, BksParameterCode.min_grp_force);
            UpdateParameterValue(item.Parameters, BksParameterCode.max_grp_force);
            UpdateParameterValue(item.Parameters, BksParameterCode.min_vel);
            UpdateParameterValue(item.Parameters, BksParameterCode.max_vel);
            UpdateParameterValue(item.Parameters, BksParameterCode.min_pos);
            UpdateParameterValue(item.Parameters, BksParameterCode.max_pos);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // When the width crosses 250, the direction image is hidden and the editors shrink
            // from 100 to 40. A separate 330 threshold below collapses the button captions and
            // narrows the buttons from 140 to 80.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 250, out bool isWide))
            {
                imageGripDirection.Visibility = isWide ? Visibility.Visible : Visibility.Collapsed;
                textEditForce.Width = rangeSliderForce.Width = textEditVelocity.Width = rangeSliderVelocity.Width = textEditPosition.Width = rangeSliderPosition.Width = isWide ? 100 : 40;
            }

            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 330, out isWide))
            {
                roundButtonGrip.Width = roundButtonRelease.Width = isWide ? 140 : 80;
                roundButtonGrip.IsCaptionVisible = roundButtonRelease.IsCaptionVisible = isWide;
            }
        }

        void OnUserControlInitialized(object sender, System.EventArgs e)
        {
            // Binding ImageSource from the XAML relies on the DataContext being this control.
            DataContext = this;
        }

        void OnRadioBoxStateChanged(object sender, System.EventArgs e)
        {
            if (radioBoxGripOut.IsChecked)
                ImageSource = "/Pictures/GripOut.png";
            else if (radioBoxGripIn.IsChecked)
                ImageSource = "/Pictures/GripIn.png";
        }

        void OnToggleBoxStateChanged(object sender, System.EventArgs e)
        {
            // Velocity and position can only be entered while the expected-position toggle is on.
            // Force is never disabled here.
            textEditVelocity.IsEnabled = rangeSliderVelocity.IsEnabled = textEditPosition.IsEnabled = rangeSliderPosition.IsEnabled = toggleBoxPosition.IsChecked;
        }

        /// <summary>
        /// Bounds for force, velocity and position, rounded to 3 decimals by UpdateParameterValue.
        /// They are 0 until a valid parameter arrives.
        /// </summary>
        private double minforce, maxforce, minvel, maxvel, minpos, maxpos;
        /// <summary>
        /// Last parsed value of each text field. Null means the text was neither a number nor an
        /// expression Utils.ComputeExpression could evaluate.
        /// </summary>
        private double? inforce, invel, inpos;

        void OnTextEditTextChanged(object sender, System.EventArgs e)
        {
            double? value;
            // A plain number is tried first. Otherwise the text goes to Utils.ComputeExpression,
            // and any exception it throws leaves the value null instead of propagating.
            if (double.TryParse((sender as TextEdit).Text, out double number))
                value = number;
            else
                try { value = Utils.ComputeExpression((sender as TextEdit).Text); }
                catch { value = null; }
            if (sender == textEditForce)
            {
                inforce = value;
                // A field is highlighted only while enabled, and only when its value is unparsable
                // or fails Utils.IsInRange against the current bounds.
                textEditForce.IsHighlighted = textEditForce.IsEnabled && (inforce is null || !Utils.IsInRange(inforce.Value, minforce, maxforce));
            }
            else if (sender == textEditVelocity)
            {
                invel = value;
                textEditVelocity.IsHighlighted = textEditVelocity.IsEnabled && (invel is null || !Utils.IsInRange(invel.Value, minvel, maxvel));
            }
            else if (sender == textEditPosition)
            {
                inpos = value;
                textEditPosition.IsHighlighted = textEditPosition.IsEnabled && (inpos is null || !Utils.IsInRange(inpos.Value, minpos, maxpos));
            }

            // Grip needs a parsed value in every enabled field, while disabled fields are ignored.
            // An out-of-range value only highlights the field and does not disable Grip.
            roundButtonGrip.IsEnabled = (!textEditForce.IsEnabled || inforce is not null)
                                     && (!textEditVelocity.IsEnabled || invel is not null)
                                     && (!textEditPosition.IsEnabled || inpos is not null);
        }
        /// <summary>
        /// Re-runs validation when a field is enabled or disabled, because both the highlight and
        /// the Grip button depend on IsEnabled. The event args are not used, so null is passed.
        /// </summary>
        internal void OnTextEditIsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            OnTextEditTextChanged(sender, null);
        }

        void OnTextEditLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Maps the typed value onto the slider's 0–100 scale. With min 20, max 100 and 60
            // entered, (60 − 20) × 100 / 80 = 50. The max > min guard prevents division by zero
            // while bounds are unset.
            if (sender == textEditForce && maxforce > minforce && inforce is not null)
                rangeSliderForce.AcceptValueSilently((inforce.Value - minforce) * 100 / (maxforce - minforce));
            else if (sender == textEditVelocity && maxvel > minvel && invel is not null)
                rangeSliderVelocity.AcceptValueSilently((invel.Value - minvel) * 100 / (maxvel - minvel));
            else if (sender == textEditPosition && maxpos > minpos && inpos is not null)
                rangeSliderPosition.AcceptValueSilently((inpos.Value - minpos) * 100 / (maxpos - minpos));
        }

        /// <summary>
        /// Converts the slider's percentage back to text. The end positions write the exact bounds,
        /// since bounds can carry 3 decimals that the whole-number rounding below would lose.
        /// </summary>
        void OnRangeSliderValueChanged(object sender, System.EventArgs e)
        {
            if (sender == rangeSliderForce && maxforce > minforce)
            {
                if (rangeSliderForce.HasMinimumValue)
                    textEditForce.Text = minforce.ToString();
                else if (rangeSliderForce.HasMaximumValue)
                    textEditForce.Text = maxforce.ToString();
                else
                    textEditForce.Text = Utils.AdjustToRange(System.Math.Round(minforce + (maxforce - minforce) * rangeSliderForce.Value / 100, 0), minforce, maxforce).ToString();
            }
            else if (sender == rangeSliderVelocity && maxvel > minvel)
            {
                if (rangeSliderVelocity.HasMinimumValue)
                    textEditVelocity.Text = minvel.ToString();
                else if (rangeSliderVelocity.HasMaximumValue)
                    textEditVelocity.Text = maxvel.ToString();
                else
                    textEditVelocity.Text = Utils.AdjustToRange(System.Math.Round(minvel + (maxvel - minvel) * rangeSliderVelocity.Value / 100, 0), minvel, maxvel).ToString();
            }
            else if (sender == rangeSliderPosition && maxpos > minpos)
            {
                if (rangeSliderPosition.HasMinimumValue)
                    textEditPosition.Text = minpos.ToString();
                else if (rangeSliderPosition.HasMaximumValue)
                    textEditPosition.Text = maxpos.ToString();
                else
                    textEditPosition.Text = Utils.AdjustToRange(System.Math.Round(minpos + (maxpos - minpos) * rangeSliderPosition.Value / 100, 0), minpos, maxpos).ToString();
            }
        }

        void OnRangeSliderPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reusing the value handler writes the slider's current value into the text field as
            // soon as the slider is pressed.
            OnRangeSliderValueChanged(sender, e);
        }

        void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            // FastStop is always set. GripDir is added for inner gripping, and the action flag
            // (GrpWpAtPos, GrpWp or ReleaseWp) is combined with these per button.
            var flags = BksControlFlags.FastStop;
            if (sender.Equals(roundButtonGrip))
            {
                if (radioBoxGripIn.IsChecked)
                    flags |= BksControlFlags.GripDir;

                // Values are sent as integers scaled by 1000 and truncated, so 12.5 becomes 12500.
                // A disabled field sends 0, and an enabled field without a parsed value gives
                // null, which blocks sending.
                int? force = textEditForce.IsEnabled ? (inforce is null ? (int?)null : (int)(inforce * 1000)) : 0;
                int? vel = textEditVelocity.IsEnabled ? (invel is null ? (int?)null : (int)(invel * 1000)) : 0;
                if (toggleBoxPosition.IsChecked)
                {
                    // With the position toggle on, all three values must be present before a
                    // GrpWpAtPos command is queued. Otherwise only force is required, and position
                    // and velocity are sent as null.
                    int? pos = !textEditPosition.IsEnabled || inpos is null ? null : (int?)(inpos * 1000);
                    if (force is not null && vel is not null && pos is not null)
                        new BksTaskWriteControl(VisualUtils.FindLogicalParent<TargetOperation>(this).Item, pos, vel, force,
                                                BksControlFlags.FastStop, flags | BksControlFlags.GrpWpAtPos).Enqueue();
                }
                else if (force is not null)
                    new BksTaskWriteControl(VisualUtils.FindLogicalParent<TargetOperation>(this).Item, null, null, force,
                                            BksControlFlags.FastStop, flags | BksControlFlags.GrpWp).Enqueue();
            }
            else if (sender.Equals(roundButtonRelease))
                new BksTaskWriteControl(VisualUtils.FindLogicalParent<TargetOperation>(this).Item, null, null, null,
                                        BksControlFlags.FastStop, flags | BksControlFlags.ReleaseWp).Enqueue();
        }

        private void UpdateParameterValue(System.Collections.Generic.IEnumerable<AdiParameter> parameters, BksParameterCode code)
        {
            // Only the first parameter matching the code is applied. If none matches, nothing
            // changes.
            foreach (var param in parameters)
                if (param.Descriptor.Code == code)
                {
                    UpdateParameterValue(param);
                    return;
                }
        }

        /// <summary>
        /// Applies one parameter only if it carries valid data. It stores the bound, pulls the
        /// field's value into range on that side, re-runs validation, and then resyncs the slider
        /// through the lost-focus handler with null args.
        /// </summary>
        public void UpdateParameterValue(AdiParameter parameter)
        {
            if (parameter.Descriptor.Code == BksParameterCode.min_grp_force && parameter.HasValidData)
            {
                // Adding 0.0005 before rounding to 3 decimals nudges a minimum upward, so 10.0002
                // becomes 10.001 rather than 10.0. Maxima subtract 0.0005 instead, so 50.0008
                // becomes 50.0.
                minforce = System.Math.Round(parameter.GetValue() + 0.0005, 3);
                // A null or too-low value is replaced by the bound. Otherwise the text stays and
                // validation is re-run directly, so the highlight reflects the new bound.
                if (inforce is null || inforce < minforce)
                    textEditForce.Text = minforce.ToString();
                else
                    OnTextEditTextChanged(textEditForce, null);
                OnTextEditLostKeyboardFocus(textEditForce, null);
            }
            else if (parameter.Descriptor.Code == BksParameterCode.max_grp_force && parameter.HasValidData)
            {
                maxforce = System.Math.Round(parameter.GetValue() - 0.0005, 3);
                if (inforce is null || inforce > maxforce)
                    textEditForce.Text = maxforce.ToString();
                else
                    OnTextEditTextChanged(textEditForce, null);
                OnTextEditLostKeyboardFocus(textEditForce, null);
            }
            else if (parameter.Descriptor.Code == BksParameterCode.min_vel && parameter.HasValidData)
            {
                minvel = System.Math.Round(parameter.GetValue() + 0.0005, 3);
                if (invel is null || invel < minvel)
                    textEditVelocity.Text = minvel.ToString();
                else
                    OnTextEditTextChanged(textEditVelocity, null);
                OnTextEditLostKeyboardFocus(textEditVelocity, null);
            }
            else if (parameter.Descriptor.Code == BksParameterCode.max_vel && parameter.HasValidData)
            {
                maxvel = System.Math.Round(parameter.GetValue() - 0.0005, 3);
                if (invel is null || invel > maxvel)
                    textEditVelocity.Text = maxvel.ToString();
                else
                    OnTextEditTextChanged(textEditVelocity, null);
                OnTextEditLostKeyboardFocus(textEditVelocity, null);
            }
            else if (parameter.Descriptor.Code == BksParameterCode.min_pos && parameter.HasValidData)
            {
                minpos = System.Math.Round(parameter.GetValue() + 0.0005, 3);
                if (inpos is null || inpos < minpos)
                    textEditPosition.Text = minpos.ToString();
                else
                    OnTextEditTextChanged(textEditPosition, null);
                OnTextEditLostKeyboardFocus(textEditPosition, null);
            }
            else if (parameter.Descriptor.Code == BksParameterCode.max_pos && parameter.HasValidData)
            {
                maxpos = System.Math.Round(parameter.GetValue() - 0.0005, 3);
                if (inpos is null || inpos > maxpos)
                    textEditPosition.Text = maxpos.ToString();
                else
                    OnTextEditTextChanged(textEditPosition, null);
                OnTextEditLostKeyboardFocus(textEditPosition, null);
            }
        }
    }
}
