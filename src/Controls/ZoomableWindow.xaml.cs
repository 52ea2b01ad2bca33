/*
 * Provides a window base class with a ZoomRatio that is changed by Ctrl with plus, minus or zero,
 * and by Ctrl with the mouse wheel; ZoomIn and ZoomOut keep it between 1.0 and 2.0. Its style is
 * applied from a XAML resource dictionary when the window is constructed. BackupState packs
 * position, size, zoom and window state into an invariant-culture word sequence, and RestoreState
 * reads the same order back, bounding the geometry to the virtual screen and applying a maximized
 * state last. StartTimer ties a dispatcher timer to the window's Closed event.
 */
using Selvinex.Common;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaktionslogik für ZoomableWindow.xaml
    /// </summary>
    public class ZoomableWindow : Window
    {
        /// <summary>
        /// The metadata has no coercion, so only ZoomIn and ZoomOut enforce the 1.0 to 2.0 range,
        /// and the public setter can assign any value.
        /// </summary>
        public static readonly DependencyProperty ZoomRatioProperty =
            DependencyProperty.Register("ZoomRatio", typeof(double), typeof(ZoomableWindow),
            new PropertyMetadata(STD_ZOOM_RATIO));

        private const double STD_ZOOM_RATIO  = 1.0;
        private const double MIN_ZOOM_RATIO  = 1.0;
        private const double MAX_ZOOM_RATIO  = 2.0;
        private const double ZOOM_RATIO_STEP = 0.1;

        public double ZoomRatio
        {
            get { return (double)GetValue(ZoomRatioProperty); }
            set { SetValue(ZoomRatioProperty, value); }
        }

        public ZoomableWindow()
        {
            // Applies the style keyed by this type from the Melbevex ZoomableWindow.xaml resource
            // dictionary.
            Style = (Style)((ResourceDictionary)Application.LoadComponent(new Uri("/Melbevex;component/Controls/ZoomableWindow.xaml", UriKind.Relative)))[typeof(ZoomableWindow)];
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // The modifiers must be exactly Control, so Ctrl+Shift+plus does not zoom;
            // main-keyboard keys and numpad keys both work.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Add || e.Key == Key.OemPlus)
                {
                    ZoomIn();
                }
                else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
                {
                    ZoomOut();
                }
                else if (e.Key == Key.D0 || e.Key == Key.NumPad0)
                {
                    ZoomReset();
                }
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            // Either Ctrl key enables wheel zoom even with other modifiers held, unlike the
            // keyboard path, and e.Handled is not set, so the event keeps routing.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Only the sign of Delta counts, so one event gives exactly one zoom step however
                // far the wheel turned.
                if (e.Delta > 0)
                {
                    ZoomIn();
                }
                else if (e.Delta < 0)
                {
                    ZoomOut();
                }
            }
        }

        public string BackupState()
        {
            // Writes six words in the order Left, Top, Width, Height, ZoomRatio, WindowState,
            // which RestoreState expects.
            return Strings.WordSequence(Left.ToString(CultureInfo.InvariantCulture),
                                        Top.ToString(CultureInfo.InvariantCulture),
                                        Width.ToString(CultureInfo.InvariantCulture),
                                        Height.ToString(CultureInfo.InvariantCulture),
                                        ZoomRatio.ToString(CultureInfo.InvariantCulture),
                                        WindowState);
        }

        public void RestoreState(string backup)
        {
            string[] words = Strings.GetWords(backup);
            // Any missing or unparsable word leaves the window completely unchanged.
            if (words.Length >= 6
                && double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double left)
                && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double top)
                && double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double width)
                && double.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double height)
                && double.TryParse(words[4], NumberStyles.Float, CultureInfo.InvariantCulture, out double zoom)
                && Enum.TryParse(words[5], out WindowState state))
            {
                // The virtual screen spans all monitors, so a position on a second monitor can be
                // restored.
                Rect rect = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                                     SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);

                // Bounds the left edge between the virtual screen's left and its right minus the
                // minimum window width; for example, with a screen from 0 to 1920 and a minimum
                // width of 136, the range is 0 to 1784.
                Left = Utils.AdjustToRange(left, rect.Left, rect.Left + rect.Width - SystemParameters.MinimumWindowWidth);
                Top = Utils.AdjustToRange(top, rect.Top, rect.Top + rect.Height - SystemParameters.MinimumWindowHeight);
                // Width and height are bounded below by the minimum window size and above by the
                // full virtual screen extent.
                Width = Utils.AdjustToRange(width, SystemParameters.MinimumWindowWidth, rect.Width);
                Height = Utils.AdjustToRange(height, SystemParameters.MinimumWindowHeight, rect.Height);

                // The zoom is restored as saved, without the 1.0 to 2.0 bounds that ZoomIn and
                // ZoomOut apply.
                ZoomRatio = zoom;

                // Only Maximized is reapplied; a saved Normal or Minimized state leaves
                // WindowState as it is.
                if (state == System.Windows.WindowState.Maximized)
                {
                    // zuletzt setzen, da sonst Werte von Left, Top, Width, Height verloren gehen könnten
                    WindowState = state;
                }
            }
        }

        /// <summary>
        /// The timer stops when the window closes.
        /// </summary>
        public void StartTimer(EventHandler handler, TimeSpan interval)
        {
            // Each call creates a separate timer on the calling thread's dispatcher, and no handle
            // is returned, so callers cannot stop it early.
            DispatcherTimer timer = new DispatcherTimer
            {
                Interval = interval
            };
            timer.Tick += handler;
            Closed += (sender, e) => timer.Stop();
            timer.Start();
        }

        public void ZoomIn()
        {
            // Multiplying makes the steps grow with the ratio: 1.0 becomes 1.1, then 1.21, then
            // 1.331, and the eighth press gives about 2.14, which is clamped to 2.0.
            ZoomRatio = Utils.AdjustToRange(ZoomRatio * (1.0 + ZOOM_RATIO_STEP), MIN_ZOOM_RATIO, MAX_ZOOM_RATIO);
        }

        public void ZoomOut()
        {
            // A step down does not undo a step up: 1.1 times 0.9 gives 0.99, which is then raised
            // to the 1.0 minimum.
            ZoomRatio = Utils.AdjustToRange(ZoomRatio * (1.0 - ZOOM_RATIO_STEP), MIN_ZOOM_RATIO, MAX_ZOOM_RATIO);
        }

        public void ZoomReset()
        {
            ZoomRatio = STD_ZOOM_RATIO;
        }
    }
}
