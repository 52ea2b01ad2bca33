using System;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    /// <summary>
    /// Flat button of the tab and tool bars. Click and the context menu come from Button; the
    /// menus that derive from it open their context menu on Click.
    /// </summary>
    public class BarButton : Button
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(BarButton));

        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }

        /// <summary>
        /// Defaults to true. The narrow layouts set it false; having no picture, the button keeps its
        /// caption, which trims.
        /// </summary>
        public static readonly DependencyProperty IsCaptionVisibleProperty =
            DependencyProperty.Register("IsCaptionVisible", typeof(bool), typeof(BarButton),
            new PropertyMetadata(true));

        public bool IsCaptionVisible { get => (bool)GetValue(IsCaptionVisibleProperty); set => SetValue(IsCaptionVisibleProperty, value); }

        /// <summary>
        /// Marks the selected tab of a bar.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(BarButton));

        public bool IsHighlighted { get => (bool)GetValue(IsHighlightedProperty); set => SetValue(IsHighlightedProperty, value); }

        /// <summary>
        /// Marks something going on behind the button, e.g. a running script.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(BarButton));

        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }

        /// <summary>
        /// The style is set here, so classes deriving from this one in XAML keep the look.
        /// </summary>
        public BarButton()
        {
            Style = (Style)((ResourceDictionary)Application.LoadComponent(new Uri(
                "/Melbevex;component/Controls/BarButton.xaml", UriKind.Relative)))[typeof(BarButton)];
            // The menus open on Click, once their items are set; a right-click opens nothing.
            ContextMenuService.SetIsEnabled(this, false);
        }
    }
}
