using System;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    /// <summary>
    /// Rounded push button with a glyph and a caption. Click, IsDefault, IsCancel and the context
    /// menu come from Button; the menus that derive from it open their context menu on Click.
    /// </summary>
    public class RoundButton : Button
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(RoundButton));

        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }

        /// <summary>
        /// Defaults to true. The narrow layouts set it false and keep only the glyph; a
        /// button without a glyph keeps its caption.
        /// </summary>
        public static readonly DependencyProperty IsCaptionVisibleProperty =
            DependencyProperty.Register("IsCaptionVisible", typeof(bool), typeof(RoundButton),
            new PropertyMetadata(true));

        public bool IsCaptionVisible { get => (bool)GetValue(IsCaptionVisibleProperty); set => SetValue(IsCaptionVisibleProperty, value); }

        /// <summary>
        /// A character of the "Segoe MDL2 Assets" font, e.g. char.ConvertFromUtf32(0xE724). Without
        /// one the glyph place stays blank.
        /// </summary>
        public static readonly DependencyProperty GlyphProperty =
            DependencyProperty.Register("Glyph", typeof(string), typeof(RoundButton));

        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }

        /// <summary>
        /// The style is set here, so classes deriving from this one in XAML keep the look.
        /// </summary>
        public RoundButton()
        {
            Style = (Style)((ResourceDictionary)Application.LoadComponent(new Uri(
                "/Melbevex;component/Controls/RoundButton.xaml", UriKind.Relative)))[typeof(RoundButton)];
            // The menus open on Click, once their items are set; a right-click opens nothing.
            ContextMenuService.SetIsEnabled(this, false);
        }
    }
}
