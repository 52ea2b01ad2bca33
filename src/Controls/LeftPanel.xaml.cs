/*
 * Side panel holding the disconnect and select buttons, an access menu, and collapsible status,
 * control and bus monitor sections. Collapse states and the compact or advanced view choices are
 * read from App.Settings when the control initializes. They are written back whenever the user
 * changes them. Each Compact and Advanced property pair is set together as opposites through
 * private setters. UpdateStatus and UpdateControl push new data into both views of their section.
 */
using System.Windows;
using System.Windows.Controls;
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.ComponentModel;

namespace Melbevex.Controls
{
    /// <summary>
    ///  Left panel.
    /// </summary>
    /// <seealso cref="Selvinex.Common.ILocalizable" />
    public partial class LeftPanel : UserControl, ILocalizable
    {
        /// <summary>
        /// The defaults describe the compact view (Compact true, Advanced false), so each pair is
        /// already opposite before settings are read.
        /// </summary>
        public static readonly DependencyProperty CompactStatusProperty = DependencyProperty.Register("CompactStatus", typeof(bool), typeof(LeftPanel), new PropertyMetadata(true));
        public static readonly DependencyProperty AdvancedStatusProperty = DependencyProperty.Register("AdvancedStatus", typeof(bool), typeof(LeftPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty CompactControlProperty = DependencyProperty.Register("CompactControl", typeof(bool), typeof(LeftPanel), new PropertyMetadata(true));
        public static readonly DependencyProperty AdvancedControlProperty = DependencyProperty.Register("AdvancedControl", typeof(bool), typeof(LeftPanel), new PropertyMetadata(false));

        public bool CompactStatus
        {
            get
            {
                return (bool)GetValue(CompactStatusProperty);
            }
            private set
            {
                SetValue(CompactStatusProperty, value);
            }
        }
        public bool AdvancedStatus
        {
            get
            {
                return (bool)GetValue(AdvancedStatusProperty);
            }
            private set
            {
                SetValue(AdvancedStatusProperty, value);
            }
        }
        public bool CompactControl
        {
            get
            {
                return (bool)GetValue(CompactControlProperty);
            }
            private set
            {
                SetValue(CompactControlProperty, value);
            }
        }
        public bool AdvancedControl
        {
            get
            {
                return (bool)GetValue(AdvancedControlProperty);
            }
            private set
            {
                SetValue(AdvancedControlProperty, value);
            }
        }

        public LeftPanel()
        {
            InitializeComponent();
            // Registers this panel so OnCultureChange relabels it when the culture changes.
            Localizer.SubscribeCultureChange(this, true);
        }
        /// <summary>
        /// Relabels every caption, tooltip, header and menu item in the current language. The two
        /// section menus share the same Compact and Advanced headers.
        /// </summary>
        public void OnCultureChange()
        {
            barButtonDisconnect.Caption = Localizer.GetString(("Disconnect", "Trennen"));
            barButtonDisconnect.ToolTip = Localizer.GetString(("Disconnect communication interface", "Kommunikationsschnittstelle trennen"));
            barButtonSelect.Caption = Localizer.GetString(("Select", "Auswahl"));
            barButtonSelect.ToolTip = Localizer.GetString(("Show module selection", "Modulauswahl anzeigen"));
            accessMenu.Caption = Localizer.GetString(("Access", "Zugriff"));
            accessMenu.ToolTip = Localizer.GetString(("Change access", "Zugriff ändern"));
            collapsibleBoxStatusInfo.Header = Localizer.GetString(("Status information", "Statusinformation"));
            collapsibleBoxControlInfo.Header = Localizer.GetString(("Control information", "Steuerinformation"));
            collapsibleBoxBusMonitor.Header = Localizer.GetString(("Bus monitor", "Busmonitor"));
            collapsibleBoxStatusInfo.MenuToolTip = collapsibleBoxControlInfo.MenuToolTip = Localizer.GetString(("View settings", "Ansichtseinstellungen"));
            (collapsibleBoxStatusInfo.ContextMenu.Items[0] as MenuItem).Header = (collapsibleBoxControlInfo.ContextMenu.Items[0] as MenuItem).Header = Localizer.GetString(("Compact", "Kompakt"));
            (collapsibleBoxStatusInfo.ContextMenu.Items[1] as MenuItem).Header = (collapsibleBoxControlInfo.ContextMenu.Items[1] as MenuItem).Header = Localizer.GetString(("Advanced", "Erweitert"));
            // Each menu caption repeats the header of the selected view, item 1 for advanced and
            // item 0 for compact. It must therefore run after the headers above are set.
            collapsibleBoxStatusInfo.MenuCaption = (collapsibleBoxStatusInfo.ContextMenu.Items[AdvancedStatus ? 1 : 0] as MenuItem).Header as string;
            collapsibleBoxControlInfo.MenuCaption = (collapsibleBoxControlInfo.ContextMenu.Items[AdvancedControl ? 1 : 0] as MenuItem).Header as string;
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Captions change only when the width check reports a change around 400. They are then
            // shown if the width is over the threshold and hidden otherwise.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 400, out bool overThreshold))
                barButtonDisconnect.IsCaptionVisible = barButtonSelect.IsCaptionVisible = accessMenu.IsCaptionVisible = overThreshold;
        }
        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            // Settings are skipped in the designer, which leaves the dependency property defaults.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // The stored flags mean closed, so true gives Closed and false gives Opened.
                collapsibleBoxStatusInfo.Mode = App.Settings.StatusInfo ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
                // The inner assignment yields the stored value, so Advanced takes it and Compact
                // its negation. A stored true gives Advanced true and Compact false.
                CompactStatus = !(AdvancedStatus = App.Settings.AdvancedStatus);
                collapsibleBoxControlInfo.Mode = App.Settings.ControlInfo ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
                CompactControl = !(AdvancedControl = App.Settings.AdvancedControl);
                collapsibleBoxBusMonitor.Mode = App.Settings.BusMonitor ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
            }
        }
        private void OnButtonClickDisconnect(object sender, RoutedEventArgs e)
        {
            // Returns to module selection and also shuts down communication.
            VisualUtils.FindLogicalParent<InteractionArea>(this).SwitchToSelection(true);
        }
        private void OnButtonClickSearch(object sender, RoutedEventArgs e)
        {
            // Returns to module selection without shutting down communication.
            VisualUtils.FindLogicalParent<InteractionArea>(this).SwitchToSelection(false);
        }
        private void OnCollapsibleBoxCollapseChanged(object sender, EventArgs e)
        {
            // Stores true when a section is closed, the same sense that initialization reads back.
            // Any other sender is ignored.
            if (sender == collapsibleBoxStatusInfo)
                App.Settings.StatusInfo = collapsibleBoxStatusInfo.Mode == CollapsibleBoxMode.Closed;
            else if (sender == collapsibleBoxControlInfo)
                App.Settings.ControlInfo = collapsibleBoxControlInfo.Mode == CollapsibleBoxMode.Closed;
            else if (sender == collapsibleBoxBusMonitor)
                App.Settings.BusMonitor = collapsibleBoxBusMonitor.Mode == CollapsibleBoxMode.Closed;
        }
        /// <summary>
        /// Before the menu shows, its check marks are synced from settings: item 1 is checked for
        /// advanced and item 0 for compact, never both.
        /// </summary>
        private void OnCollapsibleBoxStatusInfoOpeningMenu(object sender, EventArgs e)
        {
            (collapsibleBoxStatusInfo.ContextMenu.Items[0] as MenuItem).IsChecked = !((collapsibleBoxStatusInfo.ContextMenu.Items[1] as MenuItem).IsChecked = App.Settings.AdvancedStatus);
        }
        private void OnCollapsibleBoxControlInfoOpeningMenu(object sender, EventArgs e)
        {
            (collapsibleBoxControlInfo.ContextMenu.Items[0] as MenuItem).IsChecked = !((collapsibleBoxControlInfo.ContextMenu.Items[1] as MenuItem).IsChecked = App.Settings.AdvancedControl);
        }
        /// <summary>
        /// The chained assignment writes the setting, Advanced and Compact in one step. Clicking
        /// Compact stores false, sets Advanced false and Compact true, and then the caption names
        /// the chosen view.
        /// </summary>
        private void OnMenuItemStatusCompactClick(object sender, RoutedEventArgs e)
        {
            CompactStatus = !(AdvancedStatus = App.Settings.AdvancedStatus = false);
            collapsibleBoxStatusInfo.MenuCaption = (collapsibleBoxStatusInfo.ContextMenu.Items[0] as MenuItem).Header as string;
        }
        private void OnMenuItemStatusAdvancedClick(object sender, RoutedEventArgs e)
        {
            CompactStatus = !(AdvancedStatus = App.Settings.AdvancedStatus = true);
            collapsibleBoxStatusInfo.MenuCaption = (collapsibleBoxStatusInfo.ContextMenu.Items[1] as MenuItem).Header as string;
        }
        /// <summary>
        /// Same chain as the status menu handlers, acting on the control section's setting,
        /// properties and caption.
        /// </summary>
        private void OnMenuItemControlCompactClick(object sender, RoutedEventArgs e)
        {
            CompactControl = !(AdvancedControl = App.Settings.AdvancedControl = false);
            collapsibleBoxControlInfo.MenuCaption = (collapsibleBoxControlInfo.ContextMenu.Items[0] as MenuItem).Header as string;
        }
        private void OnMenuItemControlAdvancedClick(object sender, RoutedEventArgs e)
        {
            CompactControl = !(AdvancedControl = App.Settings.AdvancedControl = true);
            collapsibleBoxControlInfo.MenuCaption = (collapsibleBoxControlInfo.ContextMenu.Items[1] as MenuItem).Header as string;
        }
        /// <summary>
        /// The content grid holds the compact view at child 0 and the advanced view at child 1.
        /// Both are updated on every call, so switching views shows current data.
        /// </summary>
        public void UpdateStatus(StatusInfo status)
        {
            ((collapsibleBoxStatusInfo.Content as Grid).Children[0] as StatusInfoCompact).UpdateStatus(status);
            ((collapsibleBoxStatusInfo.Content as Grid).Children[1] as StatusInfoAdvanced).UpdateStatus(status);
        }
        /// <summary>
        /// Same two-view layout as UpdateStatus, applied to control data.
        /// </summary>
        public void UpdateControl(ControlInfo control)
        {
            ((collapsibleBoxControlInfo.Content as Grid).Children[0] as ControlInfoCompact).UpdateControl(control);
            ((collapsibleBoxControlInfo.Content as Grid).Children[1] as ControlInfoAdvanced).UpdateControl(control);
        }
    }
}
