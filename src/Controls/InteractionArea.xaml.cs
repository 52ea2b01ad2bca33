/*
 * Switches between a module selection view and a module operation view by sliding them
 * horizontally. SwitchToOperation hands the item to the operation view and waits one second on a
 * dispatcher timer. It then slides the selection view out to the left and the operation view in
 * from the right. SwitchToSelection slides back at once. The item field carries the module into
 * the animation completion, which marks it active once the operation view is in place.
 */
using Selvinex.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ease = System.Windows.Media.Animation.CubicEase;
using Animation = System.Windows.Media.Animation.DoubleAnimation;
using Timer = System.Windows.Threading.DispatcherTimer;
using System;

namespace Melbevex.Controls
{
    /// <summary>
    ///  Interaction area.
    /// </summary>
    public partial class InteractionArea : UserControl
    {
        private ModuleItem item;
        /// <summary>
        /// Used as a one-shot: SwitchToOperation starts it and the first tick stops it.
        /// </summary>
        private readonly Timer timer;

        public InteractionArea()
        {
            timer = new Timer() { Interval = System.TimeSpan.FromSeconds(1) };
            timer.Tick += AnimateSwitchingToOperation;
            InitializeComponent();
        }

        public void SwitchToOperation(ModuleItem item)
        {
            this.item = item;
            item.Operation = targetOperation;
            item.OnAttach();
            UpdateModule(targetOperation, item);
            // Both views ignore input until a slide ends at offset 0, when the completion handler
            // restores hit testing.
            targetSelection.IsHitTestVisible = targetOperation.IsHitTestVisible = false;
            timer.Start();
        }
        public void SwitchToSelection(bool disconnect)
        {
            AnimateSliding(targetOperation, 0, ActualWidth);
            AnimateSliding(targetSelection, -ActualWidth, 0);
            targetSelection.textBlockCurrentInfo.Text = Localizer.GetString(("Select a module.", "Ein Modul auswählen."));
            // The operation view's item is detached and cleared. Communication is shut down only
            // when disconnect is true.
            targetOperation.Item.OnDetach();
            targetOperation.Item = null;
            if (disconnect)
                targetSelection.ShutdownCommunication();
        }

        private void AnimateSwitchingToOperation(object sender, EventArgs e)
        {
            timer.Stop();
            targetSelection.IsWaiting = false;
            AnimateSliding(targetSelection, 0, -ActualWidth);
            AnimateSliding(targetOperation, ActualWidth, 0);
        }
        /// <summary>
        /// Slides a control between two X offsets over 1.5 s with cubic ease-out. A control that
        /// ends at 0 becomes hit-testable again, and a control that ends anywhere else is
        /// collapsed. It animates X of the control's RenderTransform, which therefore has to be a
        /// TranslateTransform.
        /// </summary>
        private void AnimateSliding(UIElement control, double from, double to)
        {
            Ease easing = new Ease { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut };
            Animation switching = new Animation
            {
                From = from,
                To = to,
                Duration = new Duration(System.TimeSpan.FromMilliseconds(1500)),
                EasingFunction = easing,
            };
            switching.Completed += (sender, e) =>
            {
                if (to == 0)
                {
                    control.IsHitTestVisible = true;
                    if (control == targetOperation)
                    {
                        item.IsAttaching = false;
                        item.IsActive = true;
                    }
                }
                else
                    control.Visibility = Visibility.Collapsed;
            };
            control.IsHitTestVisible = false;
            control.Visibility = Visibility.Visible;
            control.RenderTransform.BeginAnimation(TranslateTransform.XProperty, switching);
        }

        /// <summary>
        /// Visits the parent and then its logical descendants depth first, handing the item to
        /// every element that implements IModuleItemControl.
        /// </summary>
        private void UpdateModule(FrameworkElement parent, ModuleItem item)
        {
            (parent as IModuleItemControl)?.OnModuleChange(item);
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
                if (child is FrameworkElement)
                    UpdateModule(child as FrameworkElement, item);
        }
    }
}
