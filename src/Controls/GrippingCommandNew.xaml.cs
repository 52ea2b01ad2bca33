/*
 * Lets the user build and send grip and release commands for a gripper module. OnModuleChange
 * clears all limits and inputs, reads the module's force, velocity and position parameters, and
 * then selects Basic mode. Each parameter sets a limit field, and each limit clamps the matching
 * input. Text edits parse into the nullable in* fields and are highlighted when out of range.
 * Slider moves write text, and losing focus maps text back to slider percent. The Grip and Release
 * buttons build a BksTaskWriteControl from these inputs and enqueue it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selvinex.Common;
using Selvinex.BKS;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaction logic for GrippingCommandNew.xaml
    /// </summary>
    public partial class GrippingCommandNew : UserControl, ILocalizable, IModuleItemControl
    {
        /// <summary>
        /// Force limits are in percent of the maximum gripping force and are set only by
        /// UpdateForceLimits. Velocity limits follow the velocity text box. The raw position limits
        /// feed the slider mapping.
        /// </summary>
        private double minforce;
        private double maxforce;
        private double minvel;
        private double maxvel;
        private double minpos;
        private double maxpos;
        /// <summary>
        /// sminpos and smaxpos are the raw position limits shrunk by posmargin on each side and
        /// rounded to three decimals; the position text box is validated against these.
        /// </summary>
        private double posmargin;
        private double sminpos;
        private double smaxpos;

        /// <summary>
        /// Last parsed value of each text box; null when the text neither parses nor evaluates, and
        /// for force also when it is fractional.
        /// </summary>
        private double? inforce;
        private double? invel;
        private double? inpos;

        /// <summary>
        /// Raw force parameters from the module, null until a valid value arrives;
        /// UpdateForceLimits turns them into the percent range.
        /// </summary>
        private double? min_force_nt;
        private double? max_force_nt;
        private double? max_force_strong_mode_nt;

        /// <summary>
        /// Registers with Localizer for culture changes; OnCultureChange supplies all visible
        /// texts.
        /// </summary>
        public GrippingCommandNew()
        {
            InitializeComponent();

            Localizer.SubscribeCultureChange(this, true);
        }

        /// <summary>
        /// Every text is passed to Localizer.GetString as an English/German pair, so both languages
        /// must be edited together.
        /// </summary>
        public void OnCultureChange()
        {
            barButtonBasic.ToolTip = Localizer.GetString((
                "Gripping force up to 100% of maximum force.\n" +
                "Automatically adjusted gripping speed, matching the set gripping force.\n" +
                "Permanent pre-gripping of the workpiece possible.",

                "Greifen bis 100% Greifkraft oder kleiner.\n" +
                "Automatisch optimierte Greifgeschwindigkeit passend zur Greifkrafteinstellung.\n" +
                "Permanentes Nachgreifen des Werkstücks möglich."));
            barButtonSoft.ToolTip = Localizer.GetString((
                "Gripping force up to 100% of maximum force.\n" +
                "Reduction of impulse forces during gripping due to reduced gripping speed.\n" +
                "Permanent pre-gripping of the workpiece possible.",

                "Greifen bis 100% Greifkraft oder kleiner.\n" +
                "Reduzierung der Impulskräfte beim Greifen durch verringerte Greifgeschwindigkeit.\n" +
                "Permanentes Nachgreifen des Werkstücks möglich."));
            barButtonStrong.ToolTip = Localizer.GetString((
                "Gripping force bejond 100% gripping force.\n" +
                "Generating the maximum gripping force, subsequent activation of the gripping force maintenance.\n" +
                "Permanent pre-gripping within an adjustable time span.",

                "Greifen mit mehr als 100% Greifkraft.\n" +
                "Erzeugen der maximalen Greifkraft mit anschließend aktivierter Greifkraftsicherung.\n" +
                "Permanentes Nachgreifen innerhalb eines einstellbaren Zeitfensters möglich."));
            textBlockGripOut.Text = Localizer.GetString(("Outer gripping", "Außen Greifen"));
            textBlockGripIn.Text = Localizer.GetString(("Inner gripping", "Innen Greifen"));
            textBlockForce.Text = Localizer.GetString(("Grip force [%]", "Greifkraft [%]"));
            textBlockVelocity.Text = Localizer.GetString(("Grip velocity [mm/s]", "Greifgeschwindigkeit [mm/s]"));
            toggleBoxPosition.Caption = Localizer.GetString(("Expected workpiece positon [mm]", "Erwartete Werkstückposition [mm]"));
            textEditForce.HintEmpty = textEditVelocity.HintEmpty = textEditPosition.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
            roundButtonGrip.Caption = Localizer.GetString(("Grip", "Greifen"));
            roundButtonGrip.ToolTip = Localizer.GetString(("Grip workpiece", "Werkstück greifen"));
            roundButtonRelease.Caption = Localizer.GetString(("Release", "Freigeben"));
            roundButtonRelease.ToolTip = Localizer.GetString(("Release workpiece", "Werkstück freigeben"));
        }

        public void OnModuleChange(ModuleItem item)
        {
            // Resets all limits and inputs so nothing carries over from the previous module;
            // UpdateForceLimits then compares new limits against these zeros.
            minforce = maxforce = minvel = maxvel = minpos = maxpos = posmargin = sminpos = smaxpos = 0;
            max_force_strong_mode_nt = max_force_nt = min_force_nt = inpos = invel = inforce = null;

            // Soft is offered only for EGK types and Strong only for EGU types; a module without a
            // type is treated as EGI_80.
            barButtonSoft.Visibility = Bks.IsEGK(item.Summary.Type ?? BksGripperType.EGI_80) ? Visibility.Visible : Visibility.Collapsed;
            barButtonStrong.Visibility = Bks.IsEGU(item.Summary.Type ?? BksGripperType.EGI_80) ? Visibility.Visible : Visibility.Collapsed;

            radioBoxGripOut.IsChecked = true;
            // Calls the handler directly so the direction images match the checked radio box.
            OnRadioBoxStateChanged(radioBoxGripOut, null);

            // Position entry stays disabled until the position toggle is checked.
            toggleBoxPosition.IsChecked = textEditPosition.IsEnabled = rangeSliderPosition.IsEnabled = false;

            textEditForce.Text = textEditVelocity.Text = textEditPosition.Text = 0.ToString();

            // Each force parameter recomputes the force limits; velocity and position limits
            // follow, each clamping its own input.
            UpdateParameterValue(item.Parameters, BksParameterCode.min_grp_force);
            UpdateParameterValue(item.Parameters, BksParameterCode.max_grp_force);
            UpdateParameterValue(item.Parameters, BksParameterCode.max_allow_force);
            UpdateParameterValue(item.Parameters, BksParameterCode.min_vel);
            UpdateParameterValue(item.Parameters, BksParameterCode.max_grp_vel);

            // min_pos and max_pos use the margin that was current when they arrived, so the
            // grp_pos_margin step afterwards recomputes both shrunk limits.
            UpdateParameterValue(item.Parameters, BksParameterCode.min_pos);
            UpdateParameterValue(item.Parameters, BksParameterCode.max_pos);
            UpdateParameterValue(item.Parameters, BksParameterCode.grp_pos_margin);

            // Selecting Basic last computes the non-strong force range once all force parameters
            // are loaded.
            OnBarButtonClick(barButtonBasic,null);

            return;
        }

        /// <summary>
        /// When the width crosses 250 or 330, wide tells which side it is on; narrow layouts hide
        /// the direction image, shrink the inputs and use short captions.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            bool wide;

            if (sizeInfo.WidthChangedOverThreshold(250,out wide))
            {
                gridImageDirection.Visibility = wide ? Visibility.Visible : Visibility.Collapsed;
                textEditForce.Width = rangeSliderForce.Width = textEditVelocity.Width = rangeSliderVelocity.Width = textEditPosition.Width = rangeSliderPosition.Width = wide ? 100 : 40;
            }

            if (sizeInfo.WidthChangedOverThreshold(330, out wide))
            {
                barButtonBasic.Caption = wide ? "BasicGrip" : "Basic";
                barButtonSoft.Caption = wide ? "SoftGrip" : "Soft";
                barButtonStrong.Caption = wide ? "StrongGrip" : "Strong";
                barButtonBasic.Width = barButtonSoft.Width = barButtonStrong.Width = roundButtonGrip.Width = roundButtonRelease.Width = wide ? 140 : 80;
                roundButtonGrip.IsCaptionVisible = roundButtonRelease.IsCaptionVisible = wide;
            }
        }

        /// <summary>
        /// The assignments inside the negations return false, so the chosen button is highlighted
        /// while velocity entry is disabled for Basic and Strong and enabled for Soft.
        /// UpdateForceLimits must run afterwards because the Strong highlight picks the force
        /// range.
        /// </summary>
        private void OnBarButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender == barButtonBasic)
            {
                barButtonSoft.IsHighlighted = barButtonStrong.IsHighlighted = false;
                barButtonBasic.IsHighlighted = !(textEditVelocity.IsEnabled = rangeSliderVelocity.IsEnabled = false);
            }
            else if (sender == barButtonSoft)
            {
                barButtonBasic.IsHighlighted = barButtonStrong.IsHighlighted = false;
                barButtonSoft.IsHighlighted = (textEditVelocity.IsEnabled = rangeSliderVelocity.IsEnabled = true);
            }
            else if (sender == barButtonStrong)
            {
                barButtonBasic.IsHighlighted = barButtonSoft.IsHighlighted = false;
                barButtonStrong.IsHighlighted = !(textEditVelocity.IsEnabled = rangeSliderVelocity.IsEnabled = false);
            }
            UpdateForceLimits();

            return;
        }

        private void OnRadioBoxStateChanged(object sender, EventArgs e)
        {
            // Hidden rather than Collapsed keeps the images' layout space when the direction
            // switches.
            imageGripOut.Visibility = radioBoxGripOut.IsChecked ? Visibility.Visible : Visibility.Hidden;
            imageGripIn.Visibility = radioBoxGripIn.IsChecked ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnToggleBoxStateChanged(object sender, EventArgs e)
        {
            textEditPosition.IsEnabled = rangeSliderPosition.IsEnabled = toggleBoxPosition.IsChecked;
        }

        /// <summary>
        /// Tries a plain number first, then Utils.ComputeExpression; any exception from the
        /// expression gives null.
        /// </summary>
        private void OnTextEditTextChanged(object sender, EventArgs e)
        {
            double? number;
            double n;

            if (double.TryParse((sender as TextEdit).Text,out n))
                number = n;
            else
            {
                try
                {
                    number = Utils.ComputeExpression((sender as TextEdit).Text);
                }
                catch
                {
                    number = null;
                }
            }

            if (sender == textEditForce)
            {
                // Force must be a whole percent; 12.5 becomes null and disables Grip.
                if (number.HasValue)
                    if (number % 1 != 0)
                        number = null;
                inforce = number;
                textEditForce.IsHighlighted = textEditForce.IsEnabled && (inforce is null || !Utils.IsInRange(inforce.Value,minforce, maxforce));
                // The velocity ceiling scales with force: for maxvel 100 and force 50 the velocity
                // must lie between minvel and 50, so a force change rechecks velocity.
                if (textEditVelocity.IsEnabled)
                    textEditVelocity.IsHighlighted = inforce is null || invel is null || !Utils.IsInRange(invel.Value, minvel, maxvel * inforce.Value/100);
            }
            else if (sender == textEditVelocity)
            {
                invel = number;
                textEditVelocity.IsHighlighted = textEditVelocity.IsEnabled && ( inforce is null || invel is null || !Utils.IsInRange(invel.Value, minvel, maxvel * inforce.Value/100) );
            }
            else if (sender == textEditPosition)
            {
                inpos = number;
                textEditPosition.IsHighlighted = textEditPosition.IsEnabled && (inpos is null || !Utils.IsInRange(inpos.Value, sminpos, smaxpos));
            }

            // Grip is enabled when every enabled field holds a parsed value. Range highlighting
            // alone doesn't disable it.
            roundButtonGrip.IsEnabled = (textEditForce.IsEnabled ? inforce is double : true)
                && (textEditVelocity.IsEnabled ? invel is double : true)
                && (textEditPosition.IsEnabled ? inpos is double : true);

            return;
        }

        /// <summary>
        /// Re-runs validation when a text box is enabled or disabled, so its highlight and the Grip
        /// button follow.
        /// </summary>
        internal void OnTextEditIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnTextEditTextChanged(sender, null);
        }

        /// <summary>
        /// Maps the typed value back to a 0–100 slider percent. For example, force range 20..100
        /// with input 60 gives (60−20)·100/80 = 50.
        /// </summary>
        private void OnTextEditLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender == textEditForce)
            {
                if (maxforce > minforce && inforce is double)
                    rangeSliderForce.AcceptValueSilently((inforce.Value - minforce) * 100 / (maxforce - minforce));
            }
            else if(sender== textEditVelocity)
            {
                if (maxvel > minvel && invel is double)
                    rangeSliderVelocity.AcceptValueSilently((invel.Value - minvel) * 100 / (maxvel - minvel));
            }
            else if (sender == textEditPosition)
            {
                // Position maps over the range minus the margin on both sides: with min 0, max 100
                // and margin 5, input 50 gives (50−5)·100/90 = 50.
                if (maxpos - minpos > posmargin && inpos is double)
                    rangeSliderPosition.AcceptValueSilently((inpos.Value - minpos - posmargin) * 100 / (maxpos - minpos - posmargin * 2));
            }

            return;
        }

        /// <summary>
        /// Turns slider percent into text. At the slider ends the exact limit is written; otherwise
        /// the value is rounded to a whole number and clamped. For example, velocity 5..105 at 30%
        /// gives 5 + 100·0.3 = 35.
        /// </summary>
        private void OnRangeSliderValueChanged(object sender, EventArgs e)
        {
            if (sender == rangeSliderForce)
            {
                if (maxforce > minforce)
                    textEditForce.Text = rangeSliderForce.HasMinimumValue ? minforce.ToString()
                        : rangeSliderForce.HasMaximumValue ? maxforce.ToString()
                        : Utils.AdjustToRange(Math.Round(minforce + (maxforce - minforce) * rangeSliderForce.Value / 100, 0) , minforce, maxforce).ToString();
            }
            else if(sender == rangeSliderVelocity)
            {
                if (maxvel > minvel)
                    textEditVelocity.Text = rangeSliderVelocity.HasMinimumValue ? minvel.ToString()
                        : rangeSliderVelocity.HasMaximumValue ? maxvel.ToString()
                        : Utils.AdjustToRange(Math.Round(minvel + (maxvel - minvel) * rangeSliderVelocity.Value / 100, 0), minvel, maxvel).ToString();
            }
            else if (sender == rangeSliderPosition)
            {
                // Position ends write the margin-shrunk limits, and intermediate values are
                // clamped to them.
                if (maxpos > minpos && posmargin >= 0)
                    textEditPosition.Text = rangeSliderPosition.HasMinimumValue ? sminpos.ToString()
                        : rangeSliderPosition.HasMaximumValue ? smaxpos.ToString()
                        : Utils.AdjustToRange(Math.Round(minpos + posmargin + (maxpos - minpos - posmargin * 2) * rangeSliderPosition.Value / 100, 0), sminpos, smaxpos).ToString();
            }

            return;
        }

        /// <summary>
        /// A click on the slider writes its current value to the text even if the slider doesn't
        /// move.
        /// </summary>
        private void OnRangeSliderPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnRangeSliderValueChanged(sender, e);
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            // Every command carries FastStop plus the Gpe flag from the GeneralCommands panel of
            // the parent ControlPanel.
            BksControlFlags flags = BksControlFlags.FastStop | (VisualUtils.FindLogicalParent<ControlPanel>(this).collapsibleBoxGeneralCommands.Content as GeneralCommands).Gpe;

            if (sender == roundButtonGrip)
            {
                // GripDir selects inner gripping.
                if (radioBoxGripIn.IsChecked) { flags |= BksControlFlags.GripDir; }

                // Force goes out as whole percent, and velocity is scaled by 1000 and truncated to
                // int, so 12.5 becomes 12500. A disabled field sends 0, and an unparsed enabled
                // field sends null, which suppresses the command.
                int? force = textEditForce.IsEnabled ? (inforce is double f ? (int?)f : null) : (int?)0;
                int? velocity = textEditVelocity.IsEnabled ? (invel is double v ? (int?)(v * 1000) : null) : (int?)0;

                if (toggleBoxPosition.IsChecked)
                {
                    // Position is scaled by 1000 like velocity and sent with GrpWpAtPos. Nothing
                    // is sent unless force, velocity and position all have values.
                    int? pos = textEditPosition.IsEnabled ? (inpos is double p ? (int?)(p * 1000) : null) : null;
                    if (force.HasValue && velocity.HasValue && pos.HasValue)
                        new BksTaskWriteControl(
                            VisualUtils.FindLogicalParent<TargetOperation>(this).Item,
                            pos, velocity, force,
                            BksControlFlags.FastStop,flags | BksControlFlags.GrpWpAtPos).Enqueue();
                }
                else if (force.HasValue && velocity.HasValue)

                        new BksTaskWriteControl(
                            VisualUtils.FindLogicalParent<TargetOperation>(this).Item,
                            null, velocity, force,
                            BksControlFlags.FastStop, flags | BksControlFlags.GrpWp).Enqueue();
            }
            else if (sender == roundButtonRelease)
            {
                // Release sends no position, velocity or force, only the ReleaseWp flag.
                new BksTaskWriteControl(
                    VisualUtils.FindLogicalParent<TargetOperation>(this).Item,
                    null, null, null,
                    BksControlFlags.FastStop, flags | BksControlFlags.ReleaseWp).Enqueue();
            }

            return;
        }

        /// <summary>
        /// Applies the first parameter with the given code; does nothing if none matches.
        /// </summary>
        private void UpdateParameterValue(IEnumerable<AdiParameter> parameters, BksParameterCode code)
        {
            foreach (AdiParameter parameter in parameters)
                if (parameter.Descriptor.Code == code)
                {
                    UpdateParameterValue(parameter);
                    return;
                }
        }

        /// <summary>
        /// Parameters without valid data are ignored.
        /// </summary>
        public void UpdateParameterValue(AdiParameter parameter)
        {
            if (parameter.HasValidData)
            {
                if (parameter.Descriptor.Code == BksParameterCode.min_grp_force)
                {
                    // Force parameters only store the raw value; UpdateForceLimits derives the
                    // percent range from all three.
                    min_force_nt = parameter.GetValue();
                    UpdateForceLimits();
                    return;
                }
                else if (parameter.Descriptor.Code == BksParameterCode.max_grp_force)
                {
                    max_force_nt = parameter.GetValue();
                    UpdateForceLimits();
                    return;
                }
                else if (parameter.Descriptor.Code == BksParameterCode.max_allow_force)
                {
                    max_force_strong_mode_nt = parameter.GetValue();
                    UpdateForceLimits();   
                    return;
                }

                else if (parameter.Descriptor.Code == BksParameterCode.min_vel)
                {
                    // Adding 0.0005 before rounding moves the limit inward. For example, 0.1234
                    // becomes 0.124, and max 99.9996 minus 0.0005 rounds to 99.999.
                    minvel = Math.Round(parameter.GetValue() + 0.0005, 3);
                    // An input still on the valid side is only revalidated; a missing or violating
                    // one is replaced by the new limit. The slider is resynced either way.
                    if (invel.HasValue && !(invel < minvel))
                        OnTextEditTextChanged(textEditVelocity, null);
                    else
                        textEditVelocity.Text = minvel.ToString();
                    OnTextEditLostKeyboardFocus(textEditVelocity, null);
                    return;
                }
                else if (parameter.Descriptor.Code == BksParameterCode.max_grp_vel)
                {
                    maxvel = Math.Round(parameter.GetValue() - 0.0005, 3);
                    if (invel.HasValue && !(invel > maxvel))
                        OnTextEditTextChanged(textEditVelocity, null);
                    else
                        textEditVelocity.Text = maxvel.ToString();
                    OnTextEditLostKeyboardFocus(textEditVelocity, null);
                    return;
                }

                else if (parameter.Descriptor.Code == BksParameterCode.min_pos)
                {
                    minpos = parameter.GetValue();
                    // The minimum is shrunk by the current margin.
                    sminpos = Math.Round(minpos + posmargin + 0.0005, 3);
                    if (inpos.HasValue && !(inpos < sminpos))
                        OnTextEditTextChanged(textEditPosition, null);
                    else
                        textEditPosition.Text = sminpos.ToString();
                    OnTextEditLostKeyboardFocus(textEditPosition, null);
                    return;
                }
                else if (parameter.Descriptor.Code == BksParameterCode.max_pos)
                {
                    maxpos = parameter.GetValue();
                    // The maximum is shrunk by the current margin, mirroring the minimum.
                    smaxpos = Math.Round(maxpos - posmargin - 0.0005, 3);
                    if (inpos.HasValue && !(inpos > smaxpos))
                        OnTextEditTextChanged(textEditPosition, null);
                    else
                        textEditPosition.Text = smaxpos.ToString();
                    OnTextEditLostKeyboardFocus(textEditPosition, null);
                    return;
                }
                else if (parameter.Descriptor.Code == BksParameterCode.grp_pos_margin)
                {
                    // The margin changes both shrunk limits, so the input is clamped into
                    // [sminpos, smaxpos] from either side.
                    posmargin = parameter.GetValue();
                    sminpos = Math.Round(minpos + posmargin + 0.0005, 3);
                    smaxpos = Math.Round(maxpos - posmargin - 0.0005, 3);
                    if (inpos.HasValue && !(inpos < sminpos))
                    {
                        if (!(inpos > smaxpos))
                            OnTextEditTextChanged(textEditPosition, null);
                        else
                            textEditPosition.Text = smaxpos.ToString();
                    }
                    else
                        textEditPosition.Text = sminpos.ToString();
                    OnTextEditLostKeyboardFocus(textEditPosition, null);
                    return;
                }
            }
        }

        /// <summary>
        /// Chooses the percent force range for the current mode, then applies it through the
        /// two-argument overload.
        /// </summary>
        private void UpdateForceLimits()
        {

            if (barButtonStrong.IsHighlighted)
            {
                if (max_force_nt.HasValue && max_force_strong_mode_nt.HasValue && max_force_nt < max_force_strong_mode_nt)
                {
                    // Strong mode starts just above 100% and reaches the allowed force relative to
                    // the maximum gripping force; for example, 1500 N allowed over 1000 N gives
                    // 101..150.
                    UpdateForceLimits(101, 100 * max_force_strong_mode_nt.Value / max_force_nt.Value);
                }
                else
                {
                    // Fall Back case: Allows to generate force 
                    UpdateForceLimits(101, 150);
                }
            }
            else
            {
                if (min_force_nt.HasValue && max_force_nt.HasValue && min_force_nt < max_force_nt)
                {
                    // Other modes go from the minimum to the maximum gripping force; for example,
                    // 200 N over 1000 N gives 20..100.
                    UpdateForceLimits(100 * min_force_nt.Value / max_force_nt.Value, 100);
                }
                else
                {
                    // Fall Back case: Allows to generate force 
                    UpdateForceLimits(50, 100);
                }
            }
        }
        /// <summary>
        /// An empty or inverted range is ignored, and an unchanged one does nothing.
        /// </summary>
        private void UpdateForceLimits(double minimum,double maximum)
        {
            if (minimum < maximum)
                if (minforce != minimum || maxforce != maximum)
                {
                    // Rounds inward to whole percents: for example, 22.5..149.9 becomes 23..149.
                    minforce = Math.Ceiling(minimum);
                    maxforce = Math.Floor(maximum);
                    // A missing or too-low input becomes the minimum and a too-high one the
                    // maximum. The slider is then resynced to the input.
                    if (!(inforce is double number) || number < minforce)
                        textEditForce.Text = minforce.ToString();
                    else if (number > maxforce)
                        textEditForce.Text = maxforce.ToString();
                    OnTextEditLostKeyboardFocus(textEditForce, null);
                }
        }
    }
}
