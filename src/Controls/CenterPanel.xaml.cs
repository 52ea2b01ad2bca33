/*
 * Shows one of three panels, control, script or output signals, chosen by three bar buttons that
 * act as tabs. Each click handler highlights its own button, makes its panel visible and collapses
 * the other two. A module change shows the output button only for a service socket item and always
 * returns to the control panel. Button captions are shown or hidden together as the control's
 * width changes relative to a fixed minimum.
 */
using System.Windows;
using System.Windows.Controls;
using Selvinex.Common;

namespace Melbevex.Controls {
    public partial class CenterPanel : UserControl, ILocalizable, IModuleItemControl
    {
        #region Constructors

        public CenterPanel()
        {
            InitializeComponent();
            // Registers for culture changes so captions and tooltips follow the current language.
            Localizer.SubscribeCultureChange(this, true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the English or German caption and tooltip of each of the three buttons.
        /// </summary>
        public void OnCultureChange()
        {
            this.barButtonControl.Caption =
                Localizer.GetString(("Control", "Steuerung"));
            this.barButtonControl.ToolTip =
                Localizer.GetString((
                    "Show control commands", "Steuerungsbefehle anzeigen"));

            this.barButtonScript.Caption =
                Localizer.GetString(("Script", "Skript"));
            this.barButtonScript.ToolTip =
                Localizer.GetString((
                    "Create and execute script",
                    "Skript erstellen und ausführen"));

            this.barButtonOutput.Caption =
                Localizer.GetString(("Output", "Ausgang"));
            this.barButtonOutput.ToolTip =
                Localizer.GetString((
                    "Set output message", "Ausgangsbotschaft setzen"));
        }

        public void OnModuleChange(ModuleItem item)
        {
            this.barButtonOutput.Visibility = item.IsServiceSocket ?
                Visibility.Visible : Visibility.Collapsed;

            // Resets to the control panel, so the output panel is never left showing after its
            // button is collapsed; the handler ignores its null arguments.
            OnControlButtonClick(null, null);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Only when the helper reports a change relative to BUTTON_SPACE_MINIMUM are the
            // captions updated, and then all three get the same visible flag from it.
            if (VisualUtils.WidthChangedOverThreshold(
                sizeInfo, BUTTON_SPACE_MINIMUM, out var visible))
            {
                this.barButtonScript.IsCaptionVisible =
                    this.barButtonOutput.IsCaptionVisible =
                    this.barButtonControl.IsCaptionVisible = visible;
            }
        }

        private void OnControlButtonClick(object sender, RoutedEventArgs e)
        {
            this.barButtonControl.IsHighlighted = true;
            this.barButtonScript.IsHighlighted = false;
            this.barButtonOutput.IsHighlighted = false;
            this.controlPanel.Visibility = Visibility.Visible;
            this.scriptPanel.Visibility = Visibility.Collapsed;
            this.outputSignals.Visibility = Visibility.Collapsed;
        }

        private void OnScriptButtonClick(object sender, RoutedEventArgs e)
        {
            this.barButtonControl.IsHighlighted = false;
            this.barButtonScript.IsHighlighted = true;
            this.barButtonOutput.IsHighlighted = false;
            this.controlPanel.Visibility = Visibility.Collapsed;
            this.scriptPanel.Visibility = Visibility.Visible;
            this.outputSignals.Visibility = Visibility.Collapsed;
        }

        private void OnOutputButtonClick(object sender, RoutedEventArgs e)
        {
            this.barButtonControl.IsHighlighted = false;
            this.barButtonScript.IsHighlighted = false;
            this.barButtonOutput.IsHighlighted = true;
            this.controlPanel.Visibility = Visibility.Collapsed;
            this.scriptPanel.Visibility = Visibility.Collapsed;
            this.outputSignals.Visibility = Visibility.Visible;
        }

        #endregion

        #region Data

        /// <summary>
        /// Width in device-independent units used as the caption threshold.
        /// </summary>
        private const double BUTTON_SPACE_MINIMUM = 410;

        #endregion
    }
}
