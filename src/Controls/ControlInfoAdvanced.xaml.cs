/*
 * Displays the latest control command of a gripper module in a WPF user control. The command's
 * position, velocity and force appear as formatted strings, and each control flag appears as a
 * boolean, all held in read-only dependency properties. The control is its own DataContext, so its
 * bindings resolve against these properties. OnModuleChange should run before UpdateControl for a
 * module, because it sets the legacy field (firmware major version 4 or lower). That field decides
 * both how force is scaled and which unit the force caption shows. OnCultureChange fills indicator
 * captions and tooltips, and runs again on every module change because the force caption depends
 * on legacy.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class ControlInfoAdvanced : UserControl, ILocalizable, IModuleItemControl
    {
        #region Dependency Properties
        /// <summary>
        /// Shown as text with a default of "0" until the first UpdateControl call. The private
        /// setter means only this class writes it, in millimetres with two decimals.
        /// </summary>
        public static readonly DependencyProperty ControlPositionProperty = DependencyProperty.Register("ControlPosition", typeof(string), typeof(ControlInfoAdvanced), new PropertyMetadata("0"));
        public string ControlPosition
        {
            get => (string)GetValue(ControlPositionProperty);
            private set => SetValue(ControlPositionProperty, value);
        }

        /// <summary>
        /// Also defaults to "0" and is written only by UpdateControl, scaled by 0.001 and shown
        /// with two decimals.
        /// </summary>
        public static readonly DependencyProperty ControlVelocityProperty = DependencyProperty.Register("ControlVelocity", typeof(string), typeof(ControlInfoAdvanced), new PropertyMetadata("0"));
        public string ControlVelocity
        {
            get => (string)GetValue(ControlVelocityProperty);
            private set => SetValue(ControlVelocityProperty, value);
        }

        /// <summary>
        /// Also defaults to "0"; its scaling and unit depend on legacy (N for legacy firmware, %
        /// otherwise), as chosen in UpdateControl and OnCultureChange.
        /// </summary>
        public static readonly DependencyProperty ControlForceProperty = DependencyProperty.Register("ControlForce", typeof(string), typeof(ControlInfoAdvanced), new PropertyMetadata("0"));
        public string ControlForce
        {
            get => (string)GetValue(ControlForceProperty);
            private set => SetValue(ControlForceProperty, value);
        }



        /// <summary>
        /// Each boolean flag property is registered without metadata, so it reads false until
        /// UpdateControl copies the matching bit from the command's Flags.
        /// </summary>
        public static readonly DependencyProperty ControlFastStopProperty = DependencyProperty.Register("ControlFastStop", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlFastStop
        {
            get => (bool)GetValue(ControlFastStopProperty);
            private set => SetValue(ControlFastStopProperty, value);
        }

        /// <summary>
        /// Mirrors the Stop bit of the last command; like the other flag properties, it is replaced
        /// wholesale on each UpdateControl call.
        /// </summary>
        public static readonly DependencyProperty ControlStopProperty = DependencyProperty.Register("ControlStop", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlStop
        {
            get => (bool)GetValue(ControlStopProperty);
            private set => SetValue(ControlStopProperty, value);
        }

        public static readonly DependencyProperty ControlAckProperty = DependencyProperty.Register("ControlAck", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlAck
        {
            get => (bool)GetValue(ControlAckProperty);
            private set => SetValue(ControlAckProperty, value);
        }

        public static readonly DependencyProperty ControlRefProperty = DependencyProperty.Register("ControlRef", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlRef
        {
            get => (bool)GetValue(ControlRefProperty);
            private set => SetValue(ControlRefProperty, value);
        }

        public static readonly DependencyProperty ControlPrepShutdownProperty = DependencyProperty.Register("ControlPrepShutdown", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlPrepShutdown
        {
            get => (bool)GetValue(ControlPrepShutdownProperty);
            private set => SetValue(ControlPrepShutdownProperty, value);
        }

        public static readonly DependencyProperty ControlSoftresetProperty = DependencyProperty.Register("ControlSoftreset", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlSoftreset
        {
            get => (bool)GetValue(ControlSoftresetProperty);
            private set => SetValue(ControlSoftresetProperty, value);
        }
            
        public static readonly DependencyProperty ControlReleaseBrkProperty = DependencyProperty.Register("ControlReleaseBrk", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlReleaseBrk
        {
            get => (bool)GetValue(ControlReleaseBrkProperty);
            private set => SetValue(ControlReleaseBrkProperty, value);
        }

        public static readonly DependencyProperty ControlRptCmdTglProperty = DependencyProperty.Register("ControlRptCmdTgl", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlRptCmdTgl
        {
            get => (bool)GetValue(ControlRptCmdTglProperty);
            private set => SetValue(ControlRptCmdTglProperty, value);
        }



        /// <summary>
        /// Mirrors the PosAbsolute bit. PosRelative below is read from its own bit, so both, one or
        /// neither can be true at the same time.
        /// </summary>
        public static readonly DependencyProperty ControlPosAbsoluteProperty = DependencyProperty.Register("ControlPosAbsolute", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlPosAbsolute
        {
            get => (bool)GetValue(ControlPosAbsoluteProperty);
            private set => SetValue(ControlPosAbsoluteProperty, value);
        }

        public static readonly DependencyProperty ControlPosRelativeProperty = DependencyProperty.Register("ControlPosRelative", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlPosRelative
        {
            get => (bool)GetValue(ControlPosRelativeProperty);
            private set => SetValue(ControlPosRelativeProperty, value);
        }

        /// <summary>
        /// JogNegative and JogPositive are read independently from Flags, so the display shows
        /// whatever combination the command carries.
        /// </summary>
        public static readonly DependencyProperty ControlJogNegativeProperty = DependencyProperty.Register("ControlJogNegative", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlJogNegative
        {
            get => (bool)GetValue(ControlJogNegativeProperty);
            private set => SetValue(ControlJogNegativeProperty, value);
        }

        public static readonly DependencyProperty ControlJogPositiveProperty = DependencyProperty.Register("ControlJogPositive", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlJogPositive
        {
            get => (bool)GetValue(ControlJogPositiveProperty);
            private set => SetValue(ControlJogPositiveProperty, value);
        }
            
        public static readonly DependencyProperty ControlGrpWpProperty = DependencyProperty.Register("ControlGrpWp", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlGrpWp
        {
            get => (bool)GetValue(ControlGrpWpProperty);
            private set => SetValue(ControlGrpWpProperty, value);
        }

        public static readonly DependencyProperty ControlReleaseWpProperty = DependencyProperty.Register("ControlReleaseWp", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlReleaseWp
        {
            get => (bool)GetValue(ControlReleaseWpProperty);
            private set => SetValue(ControlReleaseWpProperty, value);
        }

        public static readonly DependencyProperty ControlGripDirProperty = DependencyProperty.Register("ControlGripDir", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlGripDir
        {
            get => (bool)GetValue(ControlGripDirProperty);
            private set => SetValue(ControlGripDirProperty, value);
        }
            
        public static readonly DependencyProperty ControlGrpWpAtPosProperty = DependencyProperty.Register("ControlGrpWpAtPos", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlGrpWpAtPos
        {
            get => (bool)GetValue(ControlGrpWpAtPosProperty);
            private set => SetValue(ControlGrpWpAtPosProperty, value);
        }



        public static readonly DependencyProperty ControlBrakeTestProperty = DependencyProperty.Register("ControlBrakeTest", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlBrakeTest
        {
            get => (bool)GetValue(ControlBrakeTestProperty);
            private set => SetValue(ControlBrakeTestProperty, value);
        }

        public static readonly DependencyProperty ControlActivateGpeProperty = DependencyProperty.Register("ControlActivateGpe", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ControlActivateGpe
        {
            get => (bool)GetValue(ControlActivateGpeProperty);
            private set => SetValue(ControlActivateGpeProperty, value);
        }

        /// <summary>
        /// Set in OnModuleChange when the firmware major version is 3 or more. It stays false until
        /// a module is selected.
        /// </summary>
        public static readonly DependencyProperty FirmwareAtLeastV3Property = DependencyProperty.Register("FirmwareAtLeastV3", typeof(bool), typeof(ControlInfoAdvanced));
        public bool FirmwareAtLeastV3
        {
            get => (bool)GetValue(FirmwareAtLeastV3Property);
            private set => SetValue(FirmwareAtLeastV3Property, value);
        }

        /// <summary>
        /// Set in OnModuleChange when the firmware major version is 5 or more.
        /// </summary>
        public static readonly DependencyProperty FirmwareAtLeastV5Property = DependencyProperty.Register("FirmwareAtLeastV5", typeof(bool), typeof(ControlInfoAdvanced));
        public bool FirmwareAtLeastV5
        {
            get => (bool)GetValue(FirmwareAtLeastV5Property);
            private set => SetValue(FirmwareAtLeastV5Property, value);
        }

        /// <summary>
        /// Set by a full Version comparison against 5.2, so 5.1 gives false while 5.2, 5.2.0 and
        /// 6.0 give true (5.2.0 counts as greater than 5.2 because an undefined build number sorts
        /// lower).
        /// </summary>
        public static readonly DependencyProperty FirmwareAtLeastV52Property = DependencyProperty.Register("FirmwareAtLeastV52", typeof(bool), typeof(ControlInfoAdvanced));
        public bool FirmwareAtLeastV52
        {
            get => (bool)GetValue(FirmwareAtLeastV52Property);
            private set => SetValue(FirmwareAtLeastV52Property, value);
        }

        /// <summary>
        /// True unless the module type is EGU or EGK. It is recomputed on each OnModuleChange.
        /// </summary>
        public static readonly DependencyProperty ModuleNotEguNotEgkProperty = DependencyProperty.Register("ModuleNotEguNotEgk", typeof(bool), typeof(ControlInfoAdvanced));
        public bool ModuleNotEguNotEgk
        {
            get => (bool)GetValue(ModuleNotEguNotEgkProperty);
            private set => SetValue(ModuleNotEguNotEgkProperty, value);
        }
        #endregion Dependency Properties

        /// <summary>
        /// Subscribes this instance to culture changes so OnCultureChange runs again when the
        /// language switches; texts are otherwise set only from OnModuleChange.
        /// </summary>
        public ControlInfoAdvanced()
        {
            InitializeComponent();

            Localizer.SubscribeCultureChange(this, true);
        }

        /// <summary>
        /// Builds every indicator caption from the flag's short name and every tooltip from its
        /// localized description. Literal texts are passed as English/German pairs. It reads
        /// legacy, so its force caption matches only after legacy has been set for the current
        /// module.
        /// </summary>
        public void OnCultureChange()
        {
            // Control indicators
            this.indicatorBoxControlFastStop.Caption = Bks.GetControlFlagShortName(BksControlFlags.FastStop);
            // FastStop is the only indicator whose tooltip gets an extra line warning that its lit
            // state has the opposite meaning of the other flags.
            this.indicatorBoxControlFastStop.ToolTip = Localizer.GetString(BksControlFlags.FastStop) + "\n" + Localizer.GetString(("Note: This indicator has inverted meaning!", "Hinweis: Dieser Indikator hat invertierte Bedeutung!"));

            this.indicatorBoxControlStop.Caption = Bks.GetControlFlagShortName(BksControlFlags.Stop);
            this.indicatorBoxControlStop.ToolTip = Localizer.GetString(BksControlFlags.Stop);

            this.indicatorBoxControlAck.Caption = Bks.GetControlFlagShortName(BksControlFlags.Ack);
            this.indicatorBoxControlAck.ToolTip = Localizer.GetString(BksControlFlags.Ack);

            this.indicatorBoxControlPrepShutdown.Caption = Bks.GetControlFlagShortName(BksControlFlags.PrepShutdown);
            this.indicatorBoxControlPrepShutdown.ToolTip = Localizer.GetString(BksControlFlags.PrepShutdown);

            this.indicatorBoxControlSoftreset.Caption = Bks.GetControlFlagShortName(BksControlFlags.Softreset);
            this.indicatorBoxControlSoftreset.ToolTip = Localizer.GetString(BksControlFlags.Softreset);

            this.indicatorBoxControlReleaseBrk.Caption = Bks.GetControlFlagShortName(BksControlFlags.ReleaseBrk);
            this.indicatorBoxControlReleaseBrk.ToolTip = Localizer.GetString(BksControlFlags.ReleaseBrk);

            this.indicatorBoxControlRptCmdTgl.Caption = Bks.GetControlFlagShortName(BksControlFlags.RptCmdTgl);
            this.indicatorBoxControlRptCmdTgl.ToolTip = Localizer.GetString(BksControlFlags.RptCmdTgl);

            this.indicatorBoxControlGripDir.Caption = Bks.GetControlFlagShortName(BksControlFlags.GripDir);
            this.indicatorBoxControlGripDir.ToolTip = Localizer.GetString(BksControlFlags.GripDir);

            this.indicatorBoxControlJogNegative.Caption = Bks.GetControlFlagShortName(BksControlFlags.JogNegative);
            this.indicatorBoxControlJogNegative.ToolTip = Localizer.GetString(BksControlFlags.JogNegative);

            this.indicatorBoxControlJogPositive.Caption = Bks.GetControlFlagShortName(BksControlFlags.JogPositive);
            this.indicatorBoxControlJogPositive.ToolTip = Localizer.GetString(BksControlFlags.JogPositive);

            this.indicatorBoxControlRef.Caption = Bks.GetControlFlagShortName(BksControlFlags.Ref);
            this.indicatorBoxControlRef.ToolTip = Localizer.GetString(BksControlFlags.Ref);

            this.indicatorBoxControlReleaseWp.Caption = Bks.GetControlFlagShortName(BksControlFlags.ReleaseWp);
            this.indicatorBoxControlReleaseWp.ToolTip = Localizer.GetString(BksControlFlags.ReleaseWp);

            this.indicatorBoxControlGrpWp.Caption = Bks.GetControlFlagShortName(BksControlFlags.GrpWp);
            this.indicatorBoxControlGrpWp.ToolTip = Localizer.GetString(BksControlFlags.GrpWp);

            this.indicatorBoxControlPosAbsolute.Caption = Bks.GetControlFlagShortName(BksControlFlags.PosAbsolute);
            this.indicatorBoxControlPosAbsolute.ToolTip = Localizer.GetString(BksControlFlags.PosAbsolute);

            this.indicatorBoxControlPosRelative.Caption = Bks.GetControlFlagShortName(BksControlFlags.PosRelative);
            this.indicatorBoxControlPosRelative.ToolTip = Localizer.GetString(BksControlFlags.PosRelative);

            this.indicatorBoxControlGrpWpAtPos.Caption = Bks.GetControlFlagShortName(BksControlFlags.GrpWpAtPos);
            this.indicatorBoxControlGrpWpAtPos.ToolTip = Localizer.GetString(BksControlFlags.GrpWpAtPos);

            this.indicatorBoxControlBrakeTest.Caption = Bks.GetControlFlagShortName(BksControlFlags.BrakeTest);
            this.indicatorBoxControlBrakeTest.ToolTip = Localizer.GetString(BksControlFlags.BrakeTest);

            this.indicatorBoxControlActivateGpe.Caption = Bks.GetControlFlagShortName(BksControlFlags.ActivateGpe);
            this.indicatorBoxControlActivateGpe.ToolTip = Localizer.GetString(BksControlFlags.ActivateGpe);

            // Control values
            this.textBlockControlPosition.Text = Localizer.GetString(("Desired position [mm]", "Soll-Position [mm]"));
            // The velocity and position labels carry fixed units because UpdateControl always
            // scales both values by 0.001.
            this.textBlockControlVelocity.Text = Localizer.GetString(("Desired velocity [mm/s]", "Soll-Geschwindigkeit [mm/s]"));
            // Picks the force unit from legacy: N for firmware 4.x and older, % otherwise. This
            // matches the scaling in UpdateControl.
            this.textBlockControlForce.Text = Localizer.GetString(legacy ? ("Desired force [N]", "Soll-Kraft [N]") : ("Desired force [%]", "Soll-Kraft [%]"));
        }

        /// <summary>
        /// Starts false, so before any OnModuleChange call force is shown unscaled with a %
        /// caption. It is shared by OnCultureChange and UpdateControl.
        /// </summary>
        bool legacy = false;

        /// <summary>
        /// Called when a different module is selected. It sets legacy first, then refreshes the
        /// texts that depend on it, then recomputes the firmware and module-type properties.
        /// </summary>
        public void OnModuleChange(ModuleItem item)
        {
            // Example: firmware 4.9 gives major 4, so legacy is true; firmware 5.0 gives false.
            legacy = item.Summary.Version.Major <= 4;

            // Runs after legacy is assigned so the force caption switches between N and % for the
            // new module. Running it earlier would leave the previous module's unit in place.
            OnCultureChange();

            // Update firmware properties
            FirmwareAtLeastV3 = item.Summary.Version.Major >= 3;
            // Example: firmware 4.9 leaves this false while FirmwareAtLeastV3 is true.
            FirmwareAtLeastV5 = item.Summary.Version.Major >= 5;
            // Uses Version's comparison operator, so minor versions count (5.1 gives false, 5.2
            // gives true).
            FirmwareAtLeastV52 = item.Summary.Version >= new Version(5, 2);
            // A missing module type is replaced by EGI_80 before both checks, so a null Type is
            // evaluated as if the module were that type.
            ModuleNotEguNotEgk = !(Bks.IsEGU(item.Summary.Type ?? BksGripperType.EGI_80) || Bks.IsEGK(item.Summary.Type ?? BksGripperType.EGI_80));
        }

        /// <summary>
        /// Narrows the value-name column when the control is narrow. The helper compares the width
        /// change against 220 and reports through wide which side the new width is on.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Calls the base first so normal layout handling still runs; the override only adjusts
            // MaxWidth afterwards.
            base.OnRenderSizeChanged(sizeInfo);
            // MaxWidth changes only when the helper reports a change relative to 220, so ordinary
            // resizes on one side of the threshold leave it alone.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 220.0, out var wide))
            {
                stackPanelValueNames.MaxWidth = wide ? double.PositiveInfinity : 40.0;
            }
        }

        /// <summary>
        /// Handles the Initialized event by making the control its own DataContext, so bindings
        /// such as ControlPosition resolve against these dependency properties.
        /// </summary>
        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            DataContext = this;
        }

        /// <summary>
        /// Copies one command into the display properties. Position and velocity are multiplied by
        /// 0.001 and formatted with two decimals, so 12340 becomes "12.34". Force is scaled the
        /// same way only when legacy is true.
        /// </summary>
        public void UpdateControl(ControlInfo control)
        {
            ControlPosition = (control.Position * 0.001).ToString("0.00");
            ControlVelocity = (control.Velocity * 0.001).ToString("0.00");
            // With legacy true, 2500 becomes 2.5 and shows as "2.5". Otherwise 80 stays 80 and
            // shows as "80", because the "0.#" format drops a trailing zero decimal. legacy must
            // already reflect this module, or the scaling is wrong.
            ControlForce = (legacy ? control.Force * 0.001 : control.Force).ToString("0.#");



            // Each flag property is set from its own HasFlag test, so every indicator reflects
            // exactly one bit of this command and no earlier state is kept.
            ControlFastStop = control.Flags.HasFlag(BksControlFlags.FastStop);
            ControlStop = control.Flags.HasFlag(BksControlFlags.Stop);
            ControlAck = control.Flags.HasFlag(BksControlFlags.Ack);
            ControlRef = control.Flags.HasFlag(BksControlFlags.Ref);
            ControlPrepShutdown = control.Flags.HasFlag(BksControlFlags.PrepShutdown);
            ControlSoftreset = control.Flags.HasFlag(BksControlFlags.Softreset);
            ControlReleaseBrk = control.Flags.HasFlag(BksControlFlags.ReleaseBrk);
            ControlRptCmdTgl = control.Flags.HasFlag(BksControlFlags.RptCmdTgl);
            ControlPosAbsolute = control.Flags.HasFlag(BksControlFlags.PosAbsolute);
            ControlPosRelative = control.Flags.HasFlag(BksControlFlags.PosRelative);
            ControlJogNegative = control.Flags.HasFlag(BksControlFlags.JogNegative);
            ControlJogPositive = control.Flags.HasFlag(BksControlFlags.JogPositive);
            ControlGrpWp = control.Flags.HasFlag(BksControlFlags.GrpWp);
            ControlReleaseWp = control.Flags.HasFlag(BksControlFlags.ReleaseWp);
            ControlGripDir = control.Flags.HasFlag(BksControlFlags.GripDir);
            ControlGrpWpAtPos = control.Flags.HasFlag(BksControlFlags.GrpWpAtPos);
            ControlBrakeTest = control.Flags.HasFlag(BksControlFlags.BrakeTest);
            ControlActivateGpe = control.Flags.HasFlag(BksControlFlags.ActivateGpe);
        }
    }
}
