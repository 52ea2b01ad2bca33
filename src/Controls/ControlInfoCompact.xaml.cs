/*
 * A WPF user control that shows one module's control data: desired position, velocity and force as
 * preformatted strings, plus one boolean indicator per control flag. The control sets its own
 * DataContext to itself, so the XAML binds straight to these dependency properties. OnModuleChange
 * should run before UpdateControl, because it sets the legacy field that picks the force unit for
 * both the label and the value scaling. OnModuleChange also sets the firmware and module-type
 * gates and refreshes every caption through OnCultureChange. UpdateControl turns raw values into
 * text and decodes the flag word, while width changes show or hide the fast-stop hint.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaction logic for ControlInfoCompact.xaml
    /// </summary>
    public partial class ControlInfoCompact : UserControl, ILocalizable, IModuleItemControl
    {
        /// <summary>
        /// True when the module's firmware major version is 4 or lower; OnModuleChange sets it.
        /// OnCultureChange reads it to pick the force label unit, and UpdateControl reads it to
        /// pick the force scaling. It starts false, so until OnModuleChange runs the force shows as
        /// an unscaled percentage.
        /// </summary>
        private bool legacy = false;

        #region Dependency Properties

        /// <summary>
        /// Holds text already formatted by UpdateControl, so the binding shows exactly that string;
        /// it reads "0" until the first update.
        /// </summary>
        public static readonly DependencyProperty ControlPositionProperty = DependencyProperty.Register(nameof(ControlPosition), typeof(string), typeof(ControlInfoCompact), new PropertyMetadata("0"));

        /// <summary>
        /// The setter is private, so only UpdateControl in this class writes the value; bindings
        /// can only read it.
        /// </summary>
        public string ControlPosition
        {
            get => (string)GetValue(ControlPositionProperty);
            private set => SetValue(ControlPositionProperty, value);
        }

        public static readonly DependencyProperty ControlVelocityProperty = DependencyProperty.Register(nameof(ControlVelocity), typeof(string), typeof(ControlInfoCompact), new PropertyMetadata("0"));

        public string ControlVelocity
        {
            get => (string)GetValue(ControlVelocityProperty);
            private set => SetValue(ControlVelocityProperty, value);
        }

        /// <summary>
        /// Like position and velocity, this is stored as text; its unit depends on legacy, and the
        /// label is switched to match in OnCultureChange.
        /// </summary>
        public static readonly DependencyProperty ControlForceProperty = DependencyProperty.Register(nameof(ControlForce), typeof(string), typeof(ControlInfoCompact), new PropertyMetadata("0"));

        public string ControlForce
        {
            get => (string)GetValue(ControlForceProperty);
            private set => SetValue(ControlForceProperty, value);
        }

        /// <summary>
        /// The flag indicators register no default metadata, so each reads false until
        /// UpdateControl sets it.
        /// </summary>
        public static readonly DependencyProperty ControlFastStopProperty = DependencyProperty.Register(nameof(ControlFastStop), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlFastStop
        {
            get => (bool)GetValue(ControlFastStopProperty);
            private set => SetValue(ControlFastStopProperty, value);
        }

        public static readonly DependencyProperty ControlStopProperty = DependencyProperty.Register(nameof(ControlStop), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlStop
        {
            get => (bool)GetValue(ControlStopProperty);
            private set => SetValue(ControlStopProperty, value);
        }

        public static readonly DependencyProperty ControlAckProperty = DependencyProperty.Register(nameof(ControlAck), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlAck
        {
            get => (bool)GetValue(ControlAckProperty);
            private set => SetValue(ControlAckProperty, value);
        }

        public static readonly DependencyProperty ControlRefProperty = DependencyProperty.Register(nameof(ControlRef), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlRef
        {
            get => (bool)GetValue(ControlRefProperty);
            private set => SetValue(ControlRefProperty, value);
        }

        public static readonly DependencyProperty ControlPrepShutdownProperty = DependencyProperty.Register(nameof(ControlPrepShutdown), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlPrepShutdown
        {
            get => (bool)GetValue(ControlPrepShutdownProperty);
            private set => SetValue(ControlPrepShutdownProperty, value);
        }

        public static readonly DependencyProperty ControlSoftresetProperty = DependencyProperty.Register(nameof(ControlSoftreset), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlSoftreset
        {
            get => (bool)GetValue(ControlSoftresetProperty);
            private set => SetValue(ControlSoftresetProperty, value);
        }

        public static readonly DependencyProperty ControlReleaseBrkProperty = DependencyProperty.Register(nameof(ControlReleaseBrk), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlReleaseBrk
        {
            get => (bool)GetValue(ControlReleaseBrkProperty);
            private set => SetValue(ControlReleaseBrkProperty, value);
        }

        public static readonly DependencyProperty ControlRptCmdTglProperty = DependencyProperty.Register(nameof(ControlRptCmdTgl), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlRptCmdTgl
        {
            get => (bool)GetValue(ControlRptCmdTglProperty);
            private set => SetValue(ControlRptCmdTglProperty, value);
        }

        public static readonly DependencyProperty ControlPosAbsoluteProperty = DependencyProperty.Register(nameof(ControlPosAbsolute), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlPosAbsolute
        {
            get => (bool)GetValue(ControlPosAbsoluteProperty);
            private set => SetValue(ControlPosAbsoluteProperty, value);
        }

        public static readonly DependencyProperty ControlPosRelativeProperty = DependencyProperty.Register(nameof(ControlPosRelative), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlPosRelative
        {
            get => (bool)GetValue(ControlPosRelativeProperty);
            private set => SetValue(ControlPosRelativeProperty, value);
        }

        public static readonly DependencyProperty ControlJogNegativeProperty = DependencyProperty.Register(nameof(ControlJogNegative), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlJogNegative
        {
            get => (bool)GetValue(ControlJogNegativeProperty);
            private set => SetValue(ControlJogNegativeProperty, value);
        }

        public static readonly DependencyProperty ControlJogPositiveProperty = DependencyProperty.Register(nameof(ControlJogPositive), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlJogPositive
        {
            get => (bool)GetValue(ControlJogPositiveProperty);
            private set => SetValue(ControlJogPositiveProperty, value);
        }

        public static readonly DependencyProperty ControlGrpWpProperty = DependencyProperty.Register(nameof(ControlGrpWp), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlGrpWp
        {
            get => (bool)GetValue(ControlGrpWpProperty);
            private set => SetValue(ControlGrpWpProperty, value);
        }

        public static readonly DependencyProperty ControlReleaseWpProperty = DependencyProperty.Register(nameof(ControlReleaseWp), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlReleaseWp
        {
            get => (bool)GetValue(ControlReleaseWpProperty);
            private set => SetValue(ControlReleaseWpProperty, value);
        }

        public static readonly DependencyProperty ControlGripDirProperty = DependencyProperty.Register(nameof(ControlGripDir), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlGripDir
        {
            get => (bool)GetValue(ControlGripDirProperty);
            private set => SetValue(ControlGripDirProperty, value);
        }

        public static readonly DependencyProperty ControlGrpWpAtPosProperty = DependencyProperty.Register(nameof(ControlGrpWpAtPos), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlGrpWpAtPos
        {
            get => (bool)GetValue(ControlGrpWpAtPosProperty);
            private set => SetValue(ControlGrpWpAtPosProperty, value);
        }

        public static readonly DependencyProperty ControlBrakeTestProperty = DependencyProperty.Register(nameof(ControlBrakeTest), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlBrakeTest
        {
            get => (bool)GetValue(ControlBrakeTestProperty);
            private set => SetValue(ControlBrakeTestProperty, value);
        }

        public static readonly DependencyProperty ControlActivateGpeProperty = DependencyProperty.Register(nameof(ControlActivateGpe), typeof(bool), typeof(ControlInfoCompact));

        public bool ControlActivateGpe
        {
            get => (bool)GetValue(ControlActivateGpeProperty);
            private set => SetValue(ControlActivateGpeProperty, value);
        }

        /// <summary>
        /// Firmware gates set only by OnModuleChange, from the module's version; they stay false
        /// until a module is assigned.
        /// </summary>
        public static readonly DependencyProperty FirmwareAtLeastV3Property = DependencyProperty.Register(nameof(FirmwareAtLeastV3), typeof(bool), typeof(ControlInfoCompact));

        public bool FirmwareAtLeastV3
        {
            get => (bool)GetValue(FirmwareAtLeastV3Property);
            private set => SetValue(FirmwareAtLeastV3Property, value);
        }

        public static readonly DependencyProperty FirmwareAtLeastV5Property = DependencyProperty.Register(nameof(FirmwareAtLeastV5), typeof(bool), typeof(ControlInfoCompact));

        public bool FirmwareAtLeastV5
        {
            get => (bool)GetValue(FirmwareAtLeastV5Property);
            private set => SetValue(FirmwareAtLeastV5Property, value);
        }

        /// <summary>
        /// Unlike the Major-only checks, this compares the whole version, so 5.1 gives false and
        /// 5.2 or 5.3 gives true.
        /// </summary>
        public static readonly DependencyProperty FirmwareAtLeastV52Property = DependencyProperty.Register(nameof(FirmwareAtLeastV52), typeof(bool), typeof(ControlInfoCompact));

        public bool FirmwareAtLeastV52
        {
            get => (bool)GetValue(FirmwareAtLeastV52Property);
            private set => SetValue(FirmwareAtLeastV52Property, value);
        }

        /// <summary>
        /// True only when the module type is neither EGU nor EGK, as judged by Bks.IsEGU and
        /// Bks.IsEGK in OnModuleChange.
        /// </summary>
        public static readonly DependencyProperty ModuleNotEguNotEgkProperty = DependencyProperty.Register(nameof(ModuleNotEguNotEgk), typeof(bool), typeof(ControlInfoCompact));


        public bool ModuleNotEguNotEgk
        {
            get => (bool)GetValue(ModuleNotEguNotEgkProperty);
            private set => SetValue(ModuleNotEguNotEgkProperty, value);
        }

        #endregion

        /// <summary>
        /// InitializeComponent must run first, because OnCultureChange writes to named elements
        /// created from the XAML.
        /// </summary>
        public ControlInfoCompact()
        {
            InitializeComponent();
            Localizer.SubscribeCultureChange(this, true);
        }

        /// <summary>
        /// Every caption and label comes from Localizer, from either an English and German text
        /// pair or a BksControlFlags value. The force label depends on legacy, so OnModuleChange
        /// calls this again after it changes legacy.
        /// </summary>
        public void OnCultureChange()
        {
            // The hint tells the user that the fast-stop indicator has inverted meaning;
            // OnRenderSizeChanged controls whether it is visible.
            textBlockControlFastStopHint.ToolTip = Localizer.GetString(("This indicator has inverted meaning",
                "Dieser Indikator hat invertierte Bedeutung"));

            indicatorRowControlFastStop.Caption = Localizer.GetString(BksControlFlags.FastStop);
            indicatorRowControlStop.Caption = Localizer.GetString(BksControlFlags.Stop);
            indicatorRowControlAck.Caption = Localizer.GetString(BksControlFlags.Ack);
            indicatorRowControlPrepShutdown.Caption = Localizer.GetString(BksControlFlags.PrepShutdown);
            indicatorRowControlSoftreset.Caption = Localizer.GetString(BksControlFlags.Softreset);
            indicatorRowControlReleaseBrk.Caption = Localizer.GetString(BksControlFlags.ReleaseBrk);
            indicatorRowControlRptCmdTgl.Caption = Localizer.GetString(BksControlFlags.RptCmdTgl);
            indicatorRowControlGripDir.Caption = Localizer.GetString(BksControlFlags.GripDir);
            indicatorRowControlJogNegative.Caption = Localizer.GetString(BksControlFlags.JogNegative);
            indicatorRowControlJogPositive.Caption = Localizer.GetString(BksControlFlags.JogPositive);
            indicatorRowControlRef.Caption = Localizer.GetString(BksControlFlags.Ref);
            indicatorRowControlReleaseWp.Caption = Localizer.GetString(BksControlFlags.ReleaseWp);
            indicatorRowControlGrpWp.Caption = Localizer.GetString(BksControlFlags.GrpWp);
            indicatorRowControlPosAbsolute.Caption = Localizer.GetString(BksControlFlags.PosAbsolute);
            indicatorRowControlPosRelative.Caption = Localizer.GetString(BksControlFlags.PosRelative);
            indicatorRowControlGrpWpAtPos.Caption = Localizer.GetString(BksControlFlags.GrpWpAtPos);
            // Unlike the other rows, this caption comes from Bks.GetControlFlagShortName, not from
            // Localizer.GetString.
            indicatorRowControlBrakeTest.Caption = Bks.GetControlFlagShortName(BksControlFlags.BrakeTest);
            indicatorRowControlActivateGpe.Caption = Localizer.GetString(BksControlFlags.ActivateGpe);

            textBlockControlPosition.Text = Localizer.GetString(("Desired position [mm]", "Soll-Position [mm]"));
            textBlockControlVelocity.Text = Localizer.GetString(("Desired velocity [mm/s]", "Soll-Geschwindigkeit [mm/s]"));
            // The label unit follows legacy: newtons for firmware 4 and lower, percent for later
            // firmware. This matches the scaling that UpdateControl applies to the force value.
            textBlockControlForce.Text = Localizer.GetString(legacy ? ("Desired force [N]", "Soll-Kraft [N]") : ("Desired force [%]", "Soll-Kraft [%]"));

        }

        /// <summary>
        /// Example: version 4.7 gives legacy true, V3 true, V5 false and V52 false. Version 5.2
        /// gives legacy false and all three gates true. Version 2.x gives legacy true and all three
        /// gates false.
        /// </summary>
        public void OnModuleChange(ModuleItem item)
        {
            legacy = item.Summary.Version.Major <= 4;
            // Runs after legacy is set so the force label switches unit at once. Without this call
            // it would keep the previous module's unit until the next culture change.
            OnCultureChange();

            FirmwareAtLeastV3 = item.Summary.Version.Major >= 3;
            FirmwareAtLeastV5 = item.Summary.Version.Major >= 5;
            FirmwareAtLeastV52 = item.Summary.Version >= new System.Version(5, 2);
            // A module with no Type is checked as EGI_80, so the gate then depends on how Bks
            // classifies that type.
            ModuleNotEguNotEgk = !Bks.IsEGU(item.Summary.Type ?? BksGripperType.EGI_80) && !Bks.IsEGK(item.Summary.Type ?? BksGripperType.EGI_80);
        }

        /// <summary>
        /// The fast-stop hint shows only in wide layouts. Its visibility changes only when
        /// VisualUtils.WidthChangedOverThreshold reports a change against the 200 threshold;
        /// otherwise the hint keeps its current state.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 200, out var wide))
            {
                textBlockControlFastStopHint.Visibility = wide ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With the control as its own DataContext, XAML bindings resolve against the dependency
        /// properties above without any external view model.
        /// </summary>
        private void OnUserControlInitialized(object sender, System.EventArgs e)
        {
            this.DataContext = this;
        }

        /// <summary>
        /// Writes to dependency properties, so it must run on the thread that owns the control. The
        /// output units depend on legacy, so run OnModuleChange first for the current module.
        /// </summary>
        public void UpdateControl(ControlInfo control)
        {
            // Position and velocity are scaled by 1/1000 and shown with two decimals. For example,
            // a raw 12340 gives "12.34", and a raw 50000 gives "50.00".
            ControlPosition = (control.Position * 0.001).ToString("0.00");
            ControlVelocity = (control.Velocity * 0.001).ToString("0.00");
            // Legacy force is also scaled by 1/1000, so 1500 gives "1.5". Later firmware shows the
            // raw value, so 80 gives "80", because the "0.#" format drops a zero decimal.
            ControlForce = (legacy ? control.Force * 0.001 : control.Force).ToString("0.#");

            // Each indicator is true exactly when its bit is set in control.Flags. The fast-stop
            // bit is shown as received; the tooltip explains its inverted meaning rather than the
            // code flipping it.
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
            // Decoded like every other flag here, even though its row caption comes from
            // Bks.GetControlFlagShortName instead of Localizer.
            ControlBrakeTest = control.Flags.HasFlag(BksControlFlags.BrakeTest);
            ControlActivateGpe = control.Flags.HasFlag(BksControlFlags.ActivateGpe);
        }
    }
}
