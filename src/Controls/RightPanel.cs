/*
 * A side panel with three bar buttons that switch between a configuration panel, a history panel
 * and an input-signal view, with one view and one highlighted button at a time. Captions come from
 * English and German text pairs and are set again on each culture change. A module change decides
 * whether the input view is offered at all and always returns the panel to configuration. Button
 * captions are shown or hidden as the control's width changes.
 */
using Selvinex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class RightPanel : UserControl, ILocalizable, IModuleItemControl
    {
        public RightPanel()
        {
            InitializeComponent();
            Localizer.SubscribeCultureChange(this, true);
        }
        public void OnCultureChange()
        {
            barButtonConfiguration.Caption = Localizer.GetString(("Configuration", "Konfiguration"));
            barButtonConfiguration.ToolTip = Localizer.GetString(("Show configuration", "Konfiguration anzeigen"));
            barButtonHistory.Caption = Localizer.GetString(("History", "Diagnose"));
            barButtonHistory.ToolTip = Localizer.GetString(("Show history", "Diagnosespeicher auflisten"));
            barButtonInput.Caption = Localizer.GetString(("Input", "Eingang"));
            barButtonInput.ToolTip = Localizer.GetString(("Monitor input signals", "Eingangssignale überwachen"));
        }
        public void OnModuleChange(ModuleItem item)
        {
            // The input view is offered only for a service socket module.
            barButtonInput.Visibility = item.IsServiceSocket ? Visibility.Visible : Visibility.Collapsed;
            // Switching to configuration on each module change also hides the input view in case
            // its button has just been collapsed.
            OnConfigurationButtonClick(null, null);
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Captions are switched only when the helper reports a change around the 450 width
            // mark, and they are shown only when it reports wide.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 450, out bool wide))
            {
                barButtonConfiguration.IsCaptionVisible = barButtonHistory.IsCaptionVisible = barButtonInput.IsCaptionVisible = wide;
            }
        }
        /// <summary>
        /// Each click handler sets all three highlights and all three visibilities, so exactly one
        /// button and one panel are active afterward.
        /// </summary>
        void OnConfigurationButtonClick(object sender, RoutedEventArgs e)
        {
            barButtonConfiguration.IsHighlighted = true;
            barButtonHistory.IsHighlighted = false;
            barButtonInput.IsHighlighted = false;
            configurationPanel.Visibility = Visibility.Visible;
            historyPanel.Visibility = Visibility.Collapsed;
            inputSignals.Visibility = Visibility.Collapsed;
        }
        void OnHistoryButtonClick(object sender, RoutedEventArgs e)
        {
            barButtonConfiguration.IsHighlighted = false;
            barButtonHistory.IsHighlighted = true;
            barButtonInput.IsHighlighted = false;
            configurationPanel.Visibility = Visibility.Collapsed;
            historyPanel.Visibility = Visibility.Visible;
            inputSignals.Visibility = Visibility.Collapsed;
            // The history panel is told it is shown only after it becomes visible.
            historyPanel.OnShow();
        }
        void OnInputButtonClick(object sender, RoutedEventArgs e)
        {
            barButtonConfiguration.IsHighlighted = false;
            barButtonHistory.IsHighlighted = false;
            barButtonInput.IsHighlighted = true;
            configurationPanel.Visibility = Visibility.Collapsed;
            historyPanel.Visibility = Visibility.Collapsed;
            inputSignals.Visibility = Visibility.Visible;
        }
    }
}
