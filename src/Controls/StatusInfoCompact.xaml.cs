/*
 * A WPF user control that mirrors a module's status as bindable dependency properties: the control
 * sets itself as its own DataContext so its XAML binds straight to them. The culture subscription
 * drives OnCultureChange, which writes captions into the named rows. OnModuleChange resets the
 * stored status and derives firmware and module-type switches from the module summary.
 * UpdateStatus maps each status flag to a bool, formats the position and the codes, and keeps the
 * status for the tooltip handlers. lastStatus is null until OnModuleChange or UpdateStatus has
 * run, so one of them must come before a code tooltip opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex.Controls
{
    /// <summary>
    /// Compact view of the module status flags, position and codes.
    /// </summary>
    public partial class StatusInfoCompact : UserControl, ILocalizable, IModuleItemControl
    {
        #region attributes

        /// <summary>
        /// The most recent status, read only when a warning or error code tooltip opens, so the
        /// tooltip text follows the latest update and not the moment the tooltip was created.
        /// OnModuleChange replaces it with a status built from a zero-filled buffer, and
        /// UpdateStatus replaces it on every update.
        /// </summary>
        private StatusInfo lastStatus;

        /// <summary>
        /// The position defaults to the string "0", while UpdateStatus always writes two decimals,
        /// so the shown format changes after the first update.
        /// </summary>
        public static readonly DependencyProperty StatusPositionProperty = DependencyProperty.Register("StatusPosition", typeof(string), typeof(StatusInfoCompact), new PropertyMetadata("0"));
        /// <summary>
        /// Each flag property has no explicit metadata, so it starts at the default bool value
        /// false until UpdateStatus sets it.
        /// </summary>
        public static readonly DependencyProperty StatusReadyForOpProperty = DependencyProperty.Register("StatusReadyForOp", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusReferencedProperty = DependencyProperty.Register("StatusReferenced", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusBrakeReleasedProperty = DependencyProperty.Register("StatusBrakeReleased", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusSoftlimitReachedProperty = DependencyProperty.Register("StatusSoftlimitReached", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusCtrlAuthorityFbProperty = DependencyProperty.Register("StatusCtrlAuthorityFb", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusReadyForSdProperty = DependencyProperty.Register("StatusReadyForSd", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusCmdSuccessProperty = DependencyProperty.Register("StatusCmdSuccess", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusNotFeasibleProperty = DependencyProperty.Register("StatusNotFeasible", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusWarningProperty = DependencyProperty.Register("StatusWarning", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusErrorProperty = DependencyProperty.Register("StatusError", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusPosReachedProperty = DependencyProperty.Register("StatusPosReached", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusWpGrippedProperty = DependencyProperty.Register("StatusWpGripped", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusNoWpDetectedProperty = DependencyProperty.Register("StatusNoWpDetected", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusWpLostProperty = DependencyProperty.Register("StatusWpLost", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusWpPreGripStartedProperty = DependencyProperty.Register("StatusWpPreGripStarted", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusWrongWpGrippedProperty = DependencyProperty.Register("StatusWrongWpGripped", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusCmdRcvdTglProperty = DependencyProperty.Register("StatusCmdRcvdTgl", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusGpeActivatedProperty = DependencyProperty.Register("StatusGpeActivated", typeof(bool), typeof(StatusInfoCompact));
        /// <summary>
        /// The code strings have no default value, so they stay null, not empty, until the first
        /// UpdateStatus.
        /// </summary>
        public static readonly DependencyProperty StatusWarningCodeProperty = DependencyProperty.Register("StatusWarningCode", typeof(string), typeof(StatusInfoCompact));
        public static readonly DependencyProperty StatusErrorCodeProperty = DependencyProperty.Register("StatusErrorCode", typeof(string), typeof(StatusInfoCompact));
        /// <summary>
        /// These switches are set only inside this control through their private setters in
        /// OnModuleChange, and they are exposed for bindings in the XAML.
        /// </summary>
        public static readonly DependencyProperty FirmwareAtLeastV2Property = DependencyProperty.Register("FirmwareAtLeastV2", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty FirmwareAtLeastV3Property = DependencyProperty.Register("FirmwareAtLeastV3", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty FirmwareAtLeastV5Property = DependencyProperty.Register("FirmwareAtLeastV5", typeof(bool), typeof(StatusInfoCompact));
        public static readonly DependencyProperty ModuleNotEguNotEgkProperty = DependencyProperty.Register("ModuleNotEguNotEgk", typeof(bool), typeof(StatusInfoCompact));

        #endregion attributes

        #region properties

        /// <summary>
        /// The CLR wrappers only forward to GetValue and SetValue, because WPF bindings and styles
        /// access the dependency property directly and skip the wrapper. Any logic added here would
        /// therefore run only for code-behind access.
        /// </summary>
        public string StatusPosition
        {
            get => (string)this.GetValue(StatusPositionProperty);
            set => this.SetValue(StatusPositionProperty, value);
        }

        public bool StatusReadyForOp
        {
            get => (bool)this.GetValue(StatusReadyForOpProperty);
            set => this.SetValue(StatusReadyForOpProperty, value);
        }

        public bool StatusReferenced
        {
            get => (bool)this.GetValue(StatusReferencedProperty);
            set => this.SetValue(StatusReferencedProperty, value);
        }

        public bool StatusBrakeReleased
        {
            get => (bool)this.GetValue(StatusBrakeReleasedProperty);
            set => this.SetValue(StatusBrakeReleasedProperty, value);
        }

        public bool StatusSoftlimitReached
        {
            get => (bool)this.GetValue(StatusSoftlimitReachedProperty);
            set => this.SetValue(StatusSoftlimitReachedProperty, value);
        }

        public bool StatusCtrlAuthorityFb
        {
            get => (bool)this.GetValue(StatusCtrlAuthorityFbProperty);
            set => this.SetValue(StatusCtrlAuthorityFbProperty, value);
        }

        public bool StatusReadyForSd
        {
            get => (bool)this.GetValue(StatusReadyForSdProperty);
            set => this.SetValue(StatusReadyForSdProperty, value);
        }

        public bool StatusCmdSuccess
        {
            get => (bool)this.GetValue(StatusCmdSuccessProperty);
            set => this.SetValue(StatusCmdSuccessProperty, value);
        }

        public bool StatusNotFeasible
        {
            get => (bool)this.GetValue(StatusNotFeasibleProperty);
            set => this.SetValue(StatusNotFeasibleProperty, value);
        }

        public bool StatusWarning
        {
            get => (bool)this.GetValue(StatusWarningProperty);
            set => this.SetValue(StatusWarningProperty, value);
        }

        public bool StatusError
        {
            get => (bool)this.GetValue(StatusErrorProperty);
            set => this.SetValue(StatusErrorProperty, value);
        }

        public bool StatusPosReached
        {
            get => (bool)this.GetValue(StatusPosReachedProperty);
            set => this.SetValue(StatusPosReachedProperty, value);
        }

        public bool StatusWpGripped
        {
            get => (bool)this.GetValue(StatusWpGrippedProperty);
            set => this.SetValue(StatusWpGrippedProperty, value);
        }

        public bool StatusNoWpDetected
        {
            get => (bool)this.GetValue(StatusNoWpDetectedProperty);
            set => this.SetValue(StatusNoWpDetectedProperty, value);
        }

        public bool StatusWpLost
        {
            get => (bool)this.GetValue(StatusWpLostProperty);
            set => this.SetValue(StatusWpLostProperty, value);
        }

        public bool StatusWpPreGripStarted
        {
            get => (bool)this.GetValue(StatusWpPreGripStartedProperty);
            set => this.SetValue(StatusWpPreGripStartedProperty, value);
        }

        public bool StatusWrongWpGripped
        {
            get => (bool)this.GetValue(StatusWrongWpGrippedProperty);
            set => this.SetValue(StatusWrongWpGrippedProperty, value);
        }

        public bool StatusCmdRcvdTgl
        {
            get => (bool)this.GetValue(StatusCmdRcvdTglProperty);
            set => this.SetValue(StatusCmdRcvdTglProperty, value);
        }

        public bool StatusGpeActivated
        {
            get => (bool)this.GetValue(StatusGpeActivatedProperty);
            set => this.SetValue(StatusGpeActivatedProperty, value);
        }

        public string StatusWarningCode
        {
            get => (string)this.GetValue(StatusWarningCodeProperty);
            set => this.SetValue(StatusWarningCodeProperty, value);
        }

        public string StatusErrorCode
        {
            get => (string)this.GetValue(StatusErrorCodeProperty);
            set => this.SetValue(StatusErrorCodeProperty, value);
        }

        /// <summary>
        /// A private setter keeps outside callers from changing the firmware switch; only
        /// OnModuleChange derives it from the module summary.
        /// </summary>
        public bool FirmwareAtLeastV2
        {
            get => (bool)this.GetValue(FirmwareAtLeastV2Property);
            private set => this.SetValue(FirmwareAtLeastV2Property, value);
        }

        public bool FirmwareAtLeastV3
        {
            get => (bool)this.GetValue(FirmwareAtLeastV3Property);
            private set => this.SetValue(FirmwareAtLeastV3Property, value);
        }

        public bool FirmwareAtLeastV5
        {
            get => (bool)this.GetValue(FirmwareAtLeastV5Property);
            private set => this.SetValue(FirmwareAtLeastV5Property, value);
        }

        /// <summary>
        /// True only for modules that Bks classifies as neither EGU nor EGK; see OnModuleChange for
        /// how a missing type is handled.
        /// </summary>
        public bool ModuleNotEguNotEgk
        {
            get => (bool)this.GetValue(ModuleNotEguNotEgkProperty);
            private set => this.SetValue(ModuleNotEguNotEgkProperty, value);
        }

        #endregion properties

        #region instances

        /// <summary>
        /// Construct and subscribe to culture changes.
        /// </summary>
        public StatusInfoCompact()
        {
            // InitializeComponent must run first, because OnCultureChange writes to named elements
            // such as indicatorRowStatusReadyForOp that exist only after it has run.
            this.InitializeComponent();
            // Registers this control with the Localizer; the control receives culture changes
            // through its ILocalizable OnCultureChange.
            Localizer.SubscribeCultureChange(this, true);
        }

        #endregion instances

        #region events

        /// <summary>
        /// Updates all captions for the current culture.
        /// </summary>
        public void OnCultureChange()
        {
            // Captions come from the same BksStatusFlags values that UpdateStatus tests, so each
            // row's caption and its value refer to the same flag. A row added here also needs a
            // matching property and a HasFlag line in UpdateStatus.
            this.indicatorRowStatusReadyForOp.Caption = Localizer.GetString(BksStatusFlags.ReadyForOp);
            this.indicatorRowStatusReferenced.Caption = Localizer.GetString(BksStatusFlags.Referenced);
            this.indicatorRowStatusBrakeReleased.Caption = Localizer.GetString(BksStatusFlags.BrakeReleased);
            this.indicatorRowStatusSoftlimitReached.Caption = Localizer.GetString(BksStatusFlags.SoftlimitReached);
            this.indicatorRowStatusCtrlAuthorityFb.Caption = Localizer.GetString(BksStatusFlags.CtrlAuthorityFb);
            this.indicatorRowStatusReadyForSd.Caption = Localizer.GetString(BksStatusFlags.ReadyForSd);
            this.indicatorRowStatusCmdSuccess.Caption = Localizer.GetString(BksStatusFlags.CmdSuccess);
            this.indicatorRowStatusNotFeasible.Caption = Localizer.GetString(BksStatusFlags.NotFeasible);
            this.indicatorRowStatusWarning.Caption = Localizer.GetString(BksStatusFlags.Warning);
            this.indicatorRowStatusError.Caption = Localizer.GetString(BksStatusFlags.Error);
            this.indicatorRowStatusPosReached.Caption = Localizer.GetString(BksStatusFlags.PosReached);
            this.indicatorRowStatusWpGripped.Caption = Localizer.GetString(BksStatusFlags.WpGripped);
            this.indicatorRowStatusNoWpDetected.Caption = Localizer.GetString(BksStatusFlags.NoWpDetected);
            this.indicatorRowStatusWpLost.Caption = Localizer.GetString(BksStatusFlags.WpLost);
            this.indicatorRowStatusWpPreGripStarted.Caption = Localizer.GetString(BksStatusFlags.WpPreGripStarted);
            this.indicatorRowStatusWrongWpGripped.Caption = Localizer.GetString(BksStatusFlags.WrongWpGripped);
            this.indicatorRowStatusCmdRcvdTgl.Caption = Localizer.GetString(BksStatusFlags.CmdRcvdTgl);
            this.indicatorRowStatusGpeActivated.Caption = Localizer.GetString(BksStatusFlags.GpeActivated);
            // Labels that have no status flag are passed as literal text pairs instead of enum
            // values.
            this.textBlockStatusPosition.Text = Localizer.GetString(("Position [mm]", "Ist-Position [mm]"));
            this.textBlockStatusWarningCode.Text = Localizer.GetString(("Warning code", "Warnung Code"));
            this.textBlockStatusErrorCode.Text = Localizer.GetString(("Error code", "Fehler Code"));
        }

        /// <summary>
        /// Resets the last status and evaluates firmware and module type of the selected module.
        /// </summary>
        public void OnModuleChange(ModuleItem item)
        {
            // Replaces the previous module's status with one built from a zero-filled buffer of
            // StatusInfo.LENGTH bytes, so a tooltip opened before the next update does not show
            // the former module's codes.
            this.lastStatus = new StatusInfo(new byte[StatusInfo.LENGTH], true);
            // The three switches are cumulative thresholds on the major version only. For example,
            // version 3.x gives V2 true, V3 true and V5 false, and version 1.x leaves all three
            // false.
            this.FirmwareAtLeastV2 = item.Summary.Version.Major >= 2;
            this.FirmwareAtLeastV3 = item.Summary.Version.Major >= 3;
            this.FirmwareAtLeastV5 = item.Summary.Version.Major >= 5;
            // A summary without a type falls back to BksGripperType.EGI_80 before the two checks.
            // The type is read twice with the same fallback, so both checks see the same value.
            this.ModuleNotEguNotEgk = !Bks.IsEGU(item.Summary.Type.GetValueOrDefault(BksGripperType.EGI_80))
                && !Bks.IsEGK(item.Summary.Type.GetValueOrDefault(BksGripperType.EGI_80));
        }

        /// <summary>
        /// Bound to the `Initialized` event in `StatusInfoCompact.xaml`.
        /// </summary>
        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            // Binding to the control itself is what lets the XAML resolve StatusPosition, the flag
            // properties and the firmware switches without any separate view model.
            this.DataContext = this;
        }

        /// <summary>
        /// Bound to the `ToolTipOpening` event of the warning code in `StatusInfoCompact.xaml`.
        /// </summary>
        private void OnWarningCodeToolTipOpening(object sender, ToolTipEventArgs e)
        {
            (sender as FrameworkElement).ToolTip = this.lastStatus.WarningTooltip;
        }

        /// <summary>
        /// Bound to the `ToolTipOpening` event of the error code in `StatusInfoCompact.xaml`.
        /// </summary>
        private void OnErrorCodeToolTipOpening(object sender, ToolTipEventArgs e)
        {
            (sender as FrameworkElement).ToolTip = this.lastStatus.ErrorTooltip;
        }

        #endregion events

        #region methods

        /// <summary>
        /// Applies a freshly read status to the displayed values.
        /// </summary>
        public void UpdateStatus(StatusInfo status)
        {
            // Position is scaled by 0.001 to match the [mm] caption and formatted with two
            // decimals in the current culture. For example, 12340 becomes "12.34" and 1500 becomes
            // "1.50".
            this.StatusPosition = (status.Position * 0.001).ToString("0.00");
            // Each flag is tested on its own with HasFlag, so any number of rows can be true at
            // once, for example Warning and Error together.
            this.StatusReadyForOp = status.Flags.HasFlag(BksStatusFlags.ReadyForOp);
            this.StatusReferenced = status.Flags.HasFlag(BksStatusFlags.Referenced);
            this.StatusBrakeReleased = status.Flags.HasFlag(BksStatusFlags.BrakeReleased);
            this.StatusSoftlimitReached = status.Flags.HasFlag(BksStatusFlags.SoftlimitReached);
            this.StatusCtrlAuthorityFb = status.Flags.HasFlag(BksStatusFlags.CtrlAuthorityFb);
            this.StatusReadyForSd = status.Flags.HasFlag(BksStatusFlags.ReadyForSd);
            this.StatusCmdSuccess = status.Flags.HasFlag(BksStatusFlags.CmdSuccess);
            this.StatusNotFeasible = status.Flags.HasFlag(BksStatusFlags.NotFeasible);
            this.StatusWarning = status.Flags.HasFlag(BksStatusFlags.Warning);
            this.StatusError = status.Flags.HasFlag(BksStatusFlags.Error);
            this.StatusPosReached = status.Flags.HasFlag(BksStatusFlags.PosReached);
            this.StatusWpGripped = status.Flags.HasFlag(BksStatusFlags.WpGripped);
            this.StatusNoWpDetected = status.Flags.HasFlag(BksStatusFlags.NoWpDetected);
            this.StatusWpLost = status.Flags.HasFlag(BksStatusFlags.WpLost);
            this.StatusWpPreGripStarted = status.Flags.HasFlag(BksStatusFlags.WpPreGripStarted);
            this.StatusWrongWpGripped = status.Flags.HasFlag(BksStatusFlags.WrongWpGripped);
            this.StatusCmdRcvdTgl = status.Flags.HasFlag(BksStatusFlags.CmdRcvdTgl);
            // The values are written through the CLR setters, so each change goes through SetValue
            // and reaches the bound XAML elements.
            this.StatusGpeActivated = status.Flags.HasFlag(BksStatusFlags.GpeActivated);
            // A code of zero shows an empty string and not the text of code zero; any nonzero code
            // shows the status's warning text. The error code below follows the same rule.
            this.StatusWarningCode = status.WarningCode != 0 ? status.WarningText : string.Empty;
            this.StatusErrorCode = status.ErrorCode != 0 ? status.ErrorText : string.Empty;
            // The status is stored last, after every displayed value has been taken from it, and
            // the tooltip handlers then read their text from this stored instance.
            this.lastStatus = status;
        }

        #endregion methods
    }
}
