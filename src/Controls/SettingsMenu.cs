/*
 * A settings button whose context menu zooms the main window in, out or back to default and
 * switches the interface language between English and German. Menu texts are refreshed on each
 * culture change. Language checkmarks are set from the current culture just before the menu opens.
 */
using Selvinex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class SettingsMenu : UserControl, ILocalizable
    {
        public SettingsMenu()
        {
            InitializeComponent();
            Localizer.SubscribeCultureChange(this, true);
        }
        public void OnCultureChange()
        {
            ToolTip = Localizer.GetString(("Application settings", "Anwendungseinstellungen"));
            separatorZoom.Tag = Localizer.GetString(("Zoom", "Zoom"));
            menuItemZoomIn.Header = Localizer.GetString(("Zoom in", "Vergrößern"));
            // InputGestureText is display text only; it shows the shortcut in the menu but binds
            // no key.
            menuItemZoomIn.InputGestureText = Localizer.GetString(("Ctrl++", "Strg++"));
            menuItemZoomOut.Header = Localizer.GetString(("Zoom out", "Verkleinern"));
            menuItemZoomOut.InputGestureText = Localizer.GetString(("Ctrl+-", "Strg+-"));
            menuItemZoomReset.Header = Localizer.GetString(("Reset", "Zurücksetzen"));
            menuItemZoomReset.InputGestureText = Localizer.GetString(("Ctrl+0", "Strg+0"));
            separatorLanguage.Tag = Localizer.GetString(("Language", "Sprache"));
            // Language names stay in their own language so each one can be found whatever the
            // current culture is.
            menuItemLanguageEnglish.Header = "English";
            menuItemLanguageGerman.Header = "Deutsch";
        }
        void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // The checkmarks are set here, right before the menu opens, so they match the culture
            // in effect at that moment.
            menuItemLanguageEnglish.IsChecked = Localizer.IsEnglish;
            menuItemLanguageGerman.IsChecked = Localizer.IsGerman;
            VisualUtils.ShowContextMenu(this);
        }
        void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // One handler serves all menu items and acts on the identity of the sender; unknown
            // senders do nothing.
            if (sender == menuItemZoomIn)
            {
                MainWindow.Current.ZoomIn();
            }
            else if (sender == menuItemZoomOut)
            {
                MainWindow.Current.ZoomOut();
            }
            else if (sender == menuItemZoomReset)
            {
                MainWindow.Current.ZoomReset();
            }
            else if (sender == menuItemLanguageEnglish)
            {
                // Assigning Localizer.Culture is the only language switch here.
                Localizer.Culture = Localizer.ENGLISH_CULTURE;
            }
            else if (sender == menuItemLanguageGerman)
            {
                Localizer.Culture = Localizer.GERMAN_CULTURE;
            }
        }
    }
}
