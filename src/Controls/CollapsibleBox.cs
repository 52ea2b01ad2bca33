using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melbevex.Controls
{
    /// <summary>
    /// Content under a header line that opens and closes it. The header line can also carry an
    /// info mark and a menu button, which opens the context menu of the box.
    /// </summary>
    public class CollapsibleBox : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(CollapsibleBox));

        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        /// <summary>
        /// Tool tip of the info mark; the mark shows only when this is set.
        /// </summary>
        public static readonly DependencyProperty InfoProperty =
            DependencyProperty.Register("Info", typeof(string), typeof(CollapsibleBox));

        public string Info { get => (string)GetValue(InfoProperty); set => SetValue(InfoProperty, value); }

        /// <summary>
        /// Setting it raises no CollapseChanged; only the user's click on the header does.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(CollapsibleBoxMode), typeof(CollapsibleBox),
            new PropertyMetadata(CollapsibleBoxMode.Opened));

        public CollapsibleBoxMode Mode { get => (CollapsibleBoxMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }

        /// <summary>
        /// Text on the menu button, e.g. the view chosen in the menu. The button shows only when a
        /// context menu is set.
        /// </summary>
        public static readonly DependencyProperty MenuCaptionProperty =
            DependencyProperty.Register("MenuCaption", typeof(string), typeof(CollapsibleBox));

        public string MenuCaption { get => (string)GetValue(MenuCaptionProperty); set => SetValue(MenuCaptionProperty, value); }

        public static readonly DependencyProperty MenuToolTipProperty =
            DependencyProperty.Register("MenuToolTip", typeof(string), typeof(CollapsibleBox));

        public string MenuToolTip { get => (string)GetValue(MenuToolTipProperty); set => SetValue(MenuToolTipProperty, value); }

        /// <summary>
        /// Raised after the user opened or closed the box; handlers read Mode for the new state.
        /// </summary>
        public event EventHandler<EventArgs> CollapseChanged;

        /// <summary>
        /// Raised just before the context menu opens, so handlers can set its check marks.
        /// </summary>
        public event EventHandler<EventArgs> OpeningMenu;

        private ButtonBase menu;

        /// <summary>
        /// Style is loaded and the template applied here, so the header buttons are wired before
        /// the constructor returns.
        /// </summary>
        public CollapsibleBox()
        {
            Style = (Style)((ResourceDictionary)Application.LoadComponent(new Uri(
                "/Melbevex;component/Controls/CollapsibleBox.xaml", UriKind.Relative)))[typeof(CollapsibleBox)];
            ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            (GetTemplateChild("PART_Header") as ButtonBase).Click += OnHeaderClick;
            (menu = GetTemplateChild("PART_Menu") as ButtonBase).Click += OnMenuClick;
        }

        private void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            if (Mode != CollapsibleBoxMode.Uncollapsible)
            {
                Mode = Mode == CollapsibleBoxMode.Closed ? CollapsibleBoxMode.Opened : CollapsibleBoxMode.Closed;
                CollapseChanged?.Invoke(this, new EventArgs());
            }
            e.Handled = true;
        }

        private void OnMenuClick(object sender, RoutedEventArgs e)
        {
            if (ContextMenu != null)
            {
                OpeningMenu?.Invoke(this, new EventArgs());
                ContextMenu.PlacementTarget = menu;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// A right click opens the same menu, so the handlers get their chance here as well.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            if (ContextMenu != null)
            {
                OpeningMenu?.Invoke(this, new EventArgs());
            }
        }
    }
}
