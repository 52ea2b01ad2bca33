/*
 * Shows the live status of one gripper module as a WPF user control: a position readout, one
 * indicator per status flag, and warning and error code texts, all bound from XAML to this
 * control's dependency properties. The Initialized handler makes the control its own DataContext.
 * OnModuleChange clears the stored status and sets the firmware-version and module-type gates for
 * a newly selected module. UpdateStatus then copies each decoded StatusInfo into the properties.
 * The warning and error tooltips are built only when they open, from the status that
 * OnModuleChange or UpdateStatus stored last, so one of those must run before a tooltip can show.
 * OnCultureChange refills captions and tooltips whenever the language changes.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class StatusInfoAdvanced : UserControl, ILocalizable, IModuleItemControl
    {
        /// <summary>
        /// The default is the number zero formatted as "0.00" once, when the type is initialised.
        /// The decimal separator therefore follows the culture in effect at that moment, for
        /// example "0,00" under German, until UpdateStatus writes a new string.
        /// </summary>
        public static readonly DependencyProperty StatusPositionProperty = DependencyProperty.Register(nameof(StatusPosition), typeof(string), typeof(StatusInfoAdvanced), new PropertyMetadata(0.ToString("0.00")));
        /// <summary>
        /// Bool properties are registered without metadata, so they default to false and every
        /// indicator reads as cleared before the first UpdateStatus.
        /// </summary>
        public static readonly DependencyProperty StatusReadyForOpProperty = DependencyProperty.Register(nameof(StatusReadyForOp), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusReferencedProperty = DependencyProperty.Register(nameof(StatusReferenced), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusBrakeReleasedProperty = DependencyProperty.Register(nameof(StatusBrakeReleased), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusSoftlimitReachedProperty = DependencyProperty.Register(nameof(StatusSoftlimitReached), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusCtrlAuthorityFbProperty = DependencyProperty.Register(nameof(StatusCtrlAuthorityFb), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusReadyForSdProperty = DependencyProperty.Register(nameof(StatusReadyForSd), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusCmdSuccessProperty = DependencyProperty.Register(nameof(StatusCmdSuccess), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusNotFeasibleProperty = DependencyProperty.Register(nameof(StatusNotFeasible), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusWarningProperty = DependencyProperty.Register(nameof(StatusWarning), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusErrorProperty = DependencyProperty.Register(nameof(StatusError), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusPosReachedProperty = DependencyProperty.Register(nameof(StatusPosReached), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusWpGrippedProperty = DependencyProperty.Register(nameof(StatusWpGripped), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusNoWpDetectedProperty = DependencyProperty.Register(nameof(StatusNoWpDetected), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusWpLostProperty = DependencyProperty.Register(nameof(StatusWpLost), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusWpPreGripStartedProperty = DependencyProperty.Register(nameof(StatusWpPreGripStarted), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusWrongWpGrippedProperty = DependencyProperty.Register(nameof(StatusWrongWpGripped), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusCmdRcvdTglProperty = DependencyProperty.Register(nameof(StatusCmdRcvdTgl), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusGpeActivatedProperty = DependencyProperty.Register(nameof(StatusGpeActivated), typeof(bool), typeof(StatusInfoAdvanced));
        /// <summary>
        /// No default is given for the code strings, so they stay null until UpdateStatus writes
        /// either the status text or an empty string.
        /// </summary>
        public static readonly DependencyProperty StatusWarningCodeProperty = DependencyProperty.Register(nameof(StatusWarningCode), typeof(string), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty StatusErrorCodeProperty = DependencyProperty.Register(nameof(StatusErrorCode), typeof(string), typeof(StatusInfoAdvanced));
        /// <summary>
        /// These gates are set only by OnModuleChange, from the major firmware version. They are
        /// cumulative, so any module that makes V5 true also makes V3 and V2 true.
        /// </summary>
        public static readonly DependencyProperty FirmwareAtLeastV2Property = DependencyProperty.Register(nameof(FirmwareAtLeastV2), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty FirmwareAtLeastV3Property = DependencyProperty.Register(nameof(FirmwareAtLeastV3), typeof(bool), typeof(StatusInfoAdvanced));
        public static readonly DependencyProperty FirmwareAtLeastV5Property = DependencyProperty.Register(nameof(FirmwareAtLeastV5), typeof(bool), typeof(StatusInfoAdvanced));
        /// <summary>
        /// True only when the selected module's type is neither of the two kinds tested in
        /// OnModuleChange.
        /// </summary>
        public static readonly DependencyProperty ModuleNotEguNotEgkProperty = DependencyProperty.Register(nameof(ModuleNotEguNotEgk), typeof(bool), typeof(StatusInfoAdvanced));
        /// <summary>
        /// Holds the StatusInfo whose text the tooltip handlers read. OnModuleChange replaces it
        /// with a blank status and UpdateStatus replaces it with each new one, so it is null until
        /// one of them has run.
        /// </summary>
        private StatusInfo lastStatus;

        /// <summary>
        /// Like every wrapper below, this only forwards to GetValue and SetValue. XAML bindings
        /// change the dependency property directly and bypass the wrapper, so logic added to a
        /// setter would not run for bound updates.
        /// </summary>
        public string StatusPosition
        {
            get
            {
                return (string)GetValue(StatusPositionProperty);
            }
            set
            {
                SetValue(StatusPositionProperty, value);
            }
        }
        public bool StatusReadyForOp
        {
            get
            {
                return (bool)GetValue(StatusReadyForOpProperty);
            }
            set
            {
                SetValue(StatusReadyForOpProperty, value);
            }
        }
        public bool StatusReferenced
        {
            get
            {
                return (bool)GetValue(StatusReferencedProperty);
            }
            set
            {
                SetValue(StatusReferencedProperty, value);
            }
        }
        public bool StatusBrakeReleased
        {
            get
            {
                return (bool)GetValue(StatusBrakeReleasedProperty);
            }
            set
            {
                SetValue(StatusBrakeReleasedProperty, value);
            }
        }
        public bool StatusSoftlimitReached
        {
            get
            {
                return (bool)GetValue(StatusSoftlimitReachedProperty);
            }
            set
            {
                SetValue(StatusSoftlimitReachedProperty, value);
            }
        }
        public bool StatusCtrlAuthorityFb
        {
            get
            {
                return (bool)GetValue(StatusCtrlAuthorityFbProperty);
            }
            set
            {
                SetValue(StatusCtrlAuthorityFbProperty, value);
            }
        }
        public bool StatusReadyForSd
        {
            get
            {
                return (bool)GetValue(StatusReadyForSdProperty);
            }
            set
            {
                SetValue(StatusReadyForSdProperty, value);
            }
        }
        public bool StatusCmdSuccess
        {
            get
            {
                return (bool)GetValue(StatusCmdSuccessProperty);
            }
            set
            {
                SetValue(StatusCmdSuccessProperty, value);
            }
        }
        public bool StatusNotFeasible
        {
            get
            {
                return (bool)GetValue(StatusNotFeasibleProperty);
            }
            set
            {
                SetValue(StatusNotFeasibleProperty, value);
            }
        }
        public bool StatusWarning
        {
            get
            {
                return (bool)GetValue(StatusWarningProperty);
            }
            set
            {
                SetValue(StatusWarningProperty, value);
            }
        }
        public bool StatusError
        {
            get
            {
                return (bool)GetValue(StatusErrorProperty);
            }
            set
            {
                SetValue(StatusErrorProperty, value);
            }
        }
        public bool StatusPosReached
        {
            get
            {
                return (bool)GetValue(StatusPosReachedProperty);
            }
            set
            {
                SetValue(StatusPosReachedProperty, value);
            }
        }
        public bool StatusWpGripped
        {
            get
            {
                return (bool)GetValue(StatusWpGrippedProperty);
            }
            set
            {
                SetValue(StatusWpGrippedProperty, value);
            }
        }
        public bool StatusNoWpDetected
        {
            get
            {
                return (bool)GetValue(StatusNoWpDetectedProperty);
            }
            set
            {
                SetValue(StatusNoWpDetectedProperty, value);
            }
        }
        public bool StatusWpLost
        {
            get
            {
                return (bool)GetValue(StatusWpLostProperty);
            }
            set
            {
                SetValue(StatusWpLostProperty, value);
            }
        }
        public bool StatusWpPreGripStarted
        {
            get
            {
                return (bool)GetValue(StatusWpPreGripStartedProperty);
            }
            set
            {
                SetValue(StatusWpPreGripStartedProperty, value);
            }
        }
        public bool StatusWrongWpGripped
        {
            get
            {
                return (bool)GetValue(StatusWrongWpGrippedProperty);
            }
            set
            {
                SetValue(StatusWrongWpGrippedProperty, value);
            }
        }
        public bool StatusCmdRcvdTgl
        {
            get
            {
                return (bool)GetValue(StatusCmdRcvdTglProperty);
            }
            set
            {
                SetValue(StatusCmdRcvdTglProperty, value);
            }
        }
        public bool StatusGpeActivated
        {
            get
            {
                return (bool)GetValue(StatusGpeActivatedProperty);
            }
            set
            {
                SetValue(StatusGpeActivatedProperty, value);
            }
        }
        public string StatusWarningCode
        {
            get
            {
                return (string)GetValue(StatusWarningCodeProperty);
            }
            set
            {
                SetValue(StatusWarningCodeProperty, value);
            }
        }
        public string StatusErrorCode
        {
            get
            {
                return (string)GetValue(StatusErrorCodeProperty);
            }
            set
            {
                SetValue(StatusErrorCodeProperty, value);
            }
        }
        /// <summary>
        /// The private setter keeps the firmware gates read-only to other code; only OnModuleChange
        /// assigns them, and bindings can still read them.
        /// </summary>
        public bool FirmwareAtLeastV2
        {
            get
            {
                return (bool)GetValue(FirmwareAtLeastV2Property);
            }
            private set
            {
                SetValue(FirmwareAtLeastV2Property, value);
            }
        }
        public bool FirmwareAtLeastV3
        {
            get
            {
                return (bool)GetValue(FirmwareAtLeastV3Property);
            }
            private set
            {
                SetValue(FirmwareAtLeastV3Property, value);
            }
        }
        public bool FirmwareAtLeastV5
        {
            get
            {
                return (bool)GetValue(FirmwareAtLeastV5Property);
            }
            private set
            {
                SetValue(FirmwareAtLeastV5Property, value);
            }
        }
        /// <summary>
        /// Private for the same reason as the firmware gates: the value is derived from the module
        /// type in OnModuleChange and is not meant to be set from outside.
        /// </summary>
        public bool ModuleNotEguNotEgk
        {
            get
            {
                return (bool)GetValue(ModuleNotEguNotEgkProperty);
            }
            private set
            {
                SetValue(ModuleNotEguNotEgkProperty, value);
            }
        }

        /// <summary>
        /// InitializeComponent creates the named indicator boxes and text blocks that
        /// OnCultureChange writes to. Subscribing only after it keeps any culture callback from
        /// reaching elements that do not yet exist.
        /// </summary>
        public StatusInfoAdvanced()
        {
            this.InitializeComponent();
            Localizer.SubscribeCultureChange(this, true);
        }

        /// <summary>
        /// For each flag, the caption gets the short name from Bks and the tooltip gets the
        /// localized text keyed by the same BksStatusFlags value. Adding a flag needs a pair of
        /// lines here, a dependency property with its wrapper, and a line in UpdateStatus, or the
        /// new indicator will have no text or will never change.
        /// </summary>
        public void OnCultureChange()
        {
            this.indicatorBoxStatusReadyForOp.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.ReadyForOp);
            this.indicatorBoxStatusReadyForOp.ToolTip = Localizer.GetString(BksStatusFlags.ReadyForOp);
            this.indicatorBoxStatusCtrlAuthorityFb.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.CtrlAuthorityFb);
            this.indicatorBoxStatusCtrlAuthorityFb.ToolTip = Localizer.GetString(BksStatusFlags.CtrlAuthorityFb);
            this.indicatorBoxStatusReadyForSd.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.ReadyForSd);
            this.indicatorBoxStatusReadyForSd.ToolTip = Localizer.GetString(BksStatusFlags.ReadyForSd);
            this.indicatorBoxStatusNotFeasible.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.NotFeasible);
            this.indicatorBoxStatusNotFeasible.ToolTip = Localizer.GetString(BksStatusFlags.NotFeasible);
            this.indicatorBoxStatusCmdSuccess.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.CmdSuccess);
            this.indicatorBoxStatusCmdSuccess.ToolTip = Localizer.GetString(BksStatusFlags.CmdSuccess);
            this.indicatorBoxStatusCmdRcvdTgl.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.CmdRcvdTgl);
            this.indicatorBoxStatusCmdRcvdTgl.ToolTip = Localizer.GetString(BksStatusFlags.CmdRcvdTgl);
            this.indicatorBoxStatusWarning.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.Warning);
            this.indicatorBoxStatusWarning.ToolTip = Localizer.GetString(BksStatusFlags.Warning);
            this.indicatorBoxStatusError.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.Error);
            this.indicatorBoxStatusError.ToolTip = Localizer.GetString(BksStatusFlags.Error);
            this.indicatorBoxStatusBrakeReleased.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.BrakeReleased);
            this.indicatorBoxStatusBrakeReleased.ToolTip = Localizer.GetString(BksStatusFlags.BrakeReleased);
            this.indicatorBoxStatusSoftlimitReached.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.SoftlimitReached);
            this.indicatorBoxStatusSoftlimitReached.ToolTip = Localizer.GetString(BksStatusFlags.SoftlimitReached);
            this.indicatorBoxStatusReferenced.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.Referenced);
            this.indicatorBoxStatusReferenced.ToolTip = Localizer.GetString(BksStatusFlags.Referenced);
            this.indicatorBoxStatusNoWpDetected.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.NoWpDetected);
            this.indicatorBoxStatusNoWpDetected.ToolTip = Localizer.GetString(BksStatusFlags.NoWpDetected);
            this.indicatorBoxStatusWpGripped.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.WpGripped);
            this.indicatorBoxStatusWpGripped.ToolTip = Localizer.GetString(BksStatusFlags.WpGripped);
            this.indicatorBoxStatusPosReached.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.PosReached);
            this.indicatorBoxStatusPosReached.ToolTip = Localizer.GetString(BksStatusFlags.PosReached);
            this.indicatorBoxStatusWpPreGripStarted.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.WpPreGripStarted);
            this.indicatorBoxStatusWpPreGripStarted.ToolTip = Localizer.GetString(BksStatusFlags.WpPreGripStarted);
            this.indicatorBoxStatusWpLost.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.WpLost);
            this.indicatorBoxStatusWpLost.ToolTip = Localizer.GetString(BksStatusFlags.WpLost);
            this.indicatorBoxStatusWrongWpGripped.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.WrongWpGripped);
            this.indicatorBoxStatusWrongWpGripped.ToolTip = Localizer.GetString(BksStatusFlags.WrongWpGripped);
            this.indicatorBoxStatusGpeActivated.Caption = Bks.GetStatusFlagShortName(BksStatusFlags.GpeActivated);
            this.indicatorBoxStatusGpeActivated.ToolTip = Localizer.GetString(BksStatusFlags.GpeActivated);
            // The three labels pass an English and German text pair, and Localizer.GetString picks
            // the entry for the current culture. The position label says millimetres, which
            // matches the scaling done in UpdateStatus.
            this.textBlockStatusPosition.Text = Localizer.GetString(("Position [mm]", "Ist-Position [mm]"));
            this.textBlockStatusWarningCode.Text = Localizer.GetString(("Warning code", "Warnung Code"));
            this.textBlockStatusErrorCode.Text = Localizer.GetString(("Error code", "Fehler Code"));
        }

        /// <summary>
        /// Called when another module is selected. It resets lastStatus to a status decoded from a
        /// zero-filled buffer of StatusInfo.LENGTH bytes, so a tooltip opened before the first
        /// update of the new module does not show text left over from the previous one.
        /// </summary>
        public void OnModuleChange(ModuleItem item)
        {
            this.lastStatus = new StatusInfo(new byte[StatusInfo.LENGTH], true);
            // Only the major version counts. For example, major 4 gives V2 true, V3 true and V5
            // false, and major 1 leaves all three false.
            this.FirmwareAtLeastV2 = item.Summary.Version.Major >= 2;
            this.FirmwareAtLeastV3 = item.Summary.Version.Major >= 3;
            this.FirmwareAtLeastV5 = item.Summary.Version.Major >= 5;
            // Summary.Type is nullable. When it is missing, EGI_80 is used in both checks, so a
            // module of unknown type gets whatever result IsEGU and IsEGK give for EGI_80.
            this.ModuleNotEguNotEgk = !Bks.IsEGU(item.Summary.Type.GetValueOrDefault(BksGripperType.EGI_80)) && !Bks.IsEGK(item.Summary.Type.GetValueOrDefault(BksGripperType.EGI_80));
        }

        #region Event & Handler

        /// <summary>
        /// The base call runs first so normal layout handling is kept. The name column's width
        /// limit is changed only when the helper reports a change against the 220-unit threshold,
        /// not on every resize.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 220, out bool wide))
            {
                // In the wide layout the value-name column may grow freely. In the narrow layout
                // it is capped at 40 units so the values keep room.
                this.stackPanelValueNames.MaxWidth = wide ? double.PositiveInfinity : 40d;
            }
        }

        /// <summary>
        /// Setting the control as its own DataContext is what lets the XAML bind directly to the
        /// Status and Firmware properties. Without it those bindings would resolve against an
        /// inherited context.
        /// </summary>
        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            this.DataContext = this;
        }

        /// <summary>
        /// The tooltip is rebuilt each time it opens from lastStatus. It therefore shows the
        /// warning detail of the latest update, or the blank status after a module change, instead
        /// of a value fixed when the code was written.
        /// </summary>
        private void OnWarningCodeToolTipOpening(object sender, ToolTipEventArgs e)
        {
            (sender as FrameworkElement).ToolTip = this.lastStatus.WarningTooltip;
        }

        /// <summary>
        /// Mirrors the warning handler, using the error tooltip text of the last stored status.
        /// </summary>
        private void OnErrorCodeToolTipOpening(object sender, ToolTipEventArgs e)
        {
            (sender as FrameworkElement).ToolTip = this.lastStatus.ErrorTooltip;
        }

        #endregion

        /// <summary>
        /// Turns one decoded status into display values. The raw position is multiplied by 0.001
        /// and formatted with two decimals, so it is taken as thousandths of the millimetre shown
        /// by the label: 1234 becomes 1.234 and is shown as "1.23", and 12500 is shown as "12.50".
        /// The formatting uses the current culture's decimal separator.
        /// </summary>
        public void UpdateStatus(StatusInfo status)
        {
            this.StatusPosition = (status.Position * 0.001).ToString("0.00");
            // Each flag is tested on its own with HasFlag, so any combination of set flags,
            // including contradictory ones, shows up exactly as the module reports it.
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
            this.StatusGpeActivated = status.Flags.HasFlag(BksStatusFlags.GpeActivated);
            // A code of zero means no active warning and clears the field to an empty string. Any
            // other code shows the status's own warning text rather than the number.
            this.StatusWarningCode = status.WarningCode != 0 ?
                    status.WarningText : string.Empty;
            // The same rule applies to errors: zero clears the field, and any other code shows
            // ErrorText.
            this.StatusErrorCode = status.ErrorCode != 0 ?
                    status.ErrorText : string.Empty;
            // The status is stored after the properties are written, so the tooltip handlers
            // describe the same status the indicators currently show.
            this.lastStatus = status;
        }
    }
}
