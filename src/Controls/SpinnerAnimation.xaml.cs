/*
 * Animates a busy spinner of nine shapes placed on a circle, rotating it in 36 degree steps from a
 * dispatcher timer. The timer runs only while the control is visible outside design mode and stops
 * when the canvas unloads.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Melbevex.Controls
{
    public partial class SpinnerAnimation : UserControl
    {
        private readonly DispatcherTimer timer;

        public SpinnerAnimation()
        {
            InitializeComponent();

            // ContextIdle priority lets ticks wait behind other dispatcher work; 100 ms per tick.
            this.timer = 
                new DispatcherTimer(
                    DispatcherPriority.ContextIdle, Dispatcher)
                {
                    Interval = new TimeSpan(0, 0, 0, 0, 100)
                };

            // Ten ticks of 36 degrees give one full turn per second, and the modulo keeps the
            // angle within 0 to 360.
            this.timer.Tick += (sender, e) =>
                this.rotateTransform.Angle =
                    (this.rotateTransform.Angle + 36) % 360;
        }

        private void OnUserControlVisibleChanged(
            object sender, DependencyPropertyChangedEventArgs e)
        {
            // The designer never starts the timer, and hiding the control stops it.
            if ((bool)e.NewValue && 
                !DesignerProperties.GetIsInDesignMode(this))
            {
                this.timer.Start();
            }
            else
            {
                this.timer.Stop();
            }
        }

        private void OnCanvasLoaded(object sender, RoutedEventArgs e)
        {
            int n = 0;
            // Places shape n at the angle of n tenths of a circle, radius 50 around (50, 50): n =
            // 0 gives Left 50 and Top 0, n = 1 about Left 20.6, Top 9.5. With nine shapes the
            // tenth slot stays empty, leaving the gap that shows the rotation.
            foreach (var shape in new Shape[] {
                this.circle0,
                this.circle1,
                this.circle2,
                this.circle3,
                this.circle4,
                this.circle5,
                this.circle6,
                this.circle7,
                this.circle8,
            })
            {
                shape.SetValue(Canvas.LeftProperty,
                    50 + Math.Sin(Math.PI + n * Math.PI * 2 / 10) * 50);
                shape.SetValue(Canvas.TopProperty,
                    50 + Math.Cos(Math.PI + n * Math.PI * 2 / 10) * 50);
                ++n;
            }
        }

        private void OnCanvasUnloaded(object sender, RoutedEventArgs e)
        {
            // Stops the timer when the canvas leaves the tree, even if no visibility change
            // arrives.
            this.timer.Stop();
        }
    }
}
