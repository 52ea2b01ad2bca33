/*
 * A WPF control that shows a module's header, image and info text and binds to its own dependency
 * properties. It sets itself as its DataContext so the XAML bindings resolve against these
 * properties. IsOffline is kept as the inverse of IsOnline through a change callback, so markup
 * can bind to either state. A divider in the layout is shown or collapsed as the control's width
 * crosses 300.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class ModuleView : UserControl
    {
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(ModuleView));
        /// <summary>
        /// Until an image is assigned, the control shows the unknown-module picture.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(string), typeof(ModuleView), new PropertyMetadata("/Pictures/UnknownModule.png"));
        public static readonly DependencyProperty ModuleInfoProperty = DependencyProperty.Register("ModuleInfo", typeof(string), typeof(ModuleView));
        /// <summary>
        /// Defaults of true here and false for IsOffline agree, so the pair is consistent before
        /// the callback first runs.
        /// </summary>
        public static readonly DependencyProperty IsOnlineProperty = DependencyProperty.Register("IsOnline", typeof(bool), typeof(ModuleView), new PropertyMetadata(true, IsOnlineChangedCallback));
        public static readonly DependencyProperty IsOfflineProperty = DependencyProperty.Register("IsOffline", typeof(bool), typeof(ModuleView), new PropertyMetadata(false));

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }
        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            internal set => SetValue(ImageSourceProperty, value);
        }
        public string ModuleInfo
        {
            get => (string)GetValue(ModuleInfoProperty);
            internal set => SetValue(ModuleInfoProperty, value);
        }
        public bool IsOnline
        {
            get => (bool)GetValue(IsOnlineProperty);
            set => SetValue(IsOnlineProperty, value);
        }
        public bool IsOffline
        {
            get => (bool)GetValue(IsOfflineProperty);
            // The private setter means IsOffline changes only through the IsOnline callback.
            private set => SetValue(IsOfflineProperty, value);
        }

        private static void IsOnlineChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback fires only on a real change of IsOnline, and it always writes the
            // negated new value.
            if (d is ModuleView moduleView)
                moduleView.IsOffline = !(bool)e.NewValue;
        }

        public ModuleView() => InitializeComponent();
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The divider is touched only when the helper reports a width change relative to 300;
            // wideMode then decides whether it is visible.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 300.0, out bool wideMode))
                gridDivider.Visibility = wideMode ? Visibility.Visible : Visibility.Collapsed;
        }
        private void OnUserControlInitialized(object sender, EventArgs e) => DataContext = this;
    }
}
