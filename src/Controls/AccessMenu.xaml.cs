/*
 * Provides a bar button that opens a context menu for changing the user and for choosing which
 * interface holds control authority over the module item of the enclosing TargetOperation. Each
 * click first enables or disables the authority entries from that item's module type, summary
 * version and fieldbus, then shows the menu. Choosing an entry creates a BKS task for the same
 * item and enqueues it. Shake plays a short horizontal jitter with the button highlighted and
 * ignores further calls until it ends.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex.Controls
{
    public partial class AccessMenu : BarButton, ILocalizable
    {
        #region Constructors

        public AccessMenu()
        {
            InitializeComponent();
            // Registers for culture changes so menu texts follow the current language.
            Localizer.SubscribeCultureChange(this, true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the English or German texts of the menu entries and the authority separator's Tag.
        /// </summary>
        public void OnCultureChange()
        {
            this.menuItemUserChange.Header =
                Localizer.GetString(("Set user...", "Nutzer setzen..."));
            this.separatorAuthority.Tag =
                Localizer.GetString(
                    ("Control authority", "Steuerhoheit"));
            this.menuItemAuthorityService.Header =
                Localizer.GetString(("Service CAN", "Service CAN"));
            this.menuItemAuthorityEthernet.Header =
                Localizer.GetString(("Ethernet", "Ethernet"));
            this.menuItemAuthorityFieldbus.Header =
                Localizer.GetString(("Fieldbus", "Feldbus"));
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Enable or disable control authority options
            var item = VisualUtils.FindLogicalParent<TargetOperation>(this).Item;
            // A missing fieldbus counts as Unknown, which leaves the Ethernet entry disabled.
            var fieldbus = item.Summary.Fieldbus ?? BksFieldbusType.Unknown;
            // For example, major version 4 is legacy and 5 is not.
            var legacy = item.Summary.Version.Major <= LEGACY_MAJOR_VERSION;
            // On a legacy item the Service and Fieldbus entries stay enabled only for a
            // BksModuleService module.
            this.menuItemAuthorityService.IsEnabled = 
            this.menuItemAuthorityFieldbus.IsEnabled =
                item.Module is BksModuleService || !legacy;
            // Ethernet needs the same module or version condition plus a Profinet, EtherNetIP or
            // EtherCAT fieldbus, so a non-legacy item on another fieldbus gets Service and
            // Fieldbus but not Ethernet.
            this.menuItemAuthorityEthernet.IsEnabled = 
                (item.Module is BksModuleService || !legacy) &&
                (fieldbus == BksFieldbusType.Profinet ||
                fieldbus == BksFieldbusType.EtherNetIP ||
                fieldbus == BksFieldbusType.EtherCAT);

            // The enabled states are set before the menu opens, so they match the item at the
            // moment of the click.
            VisualUtils.ShowContextMenu(this);
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (sender == this.menuItemUserChange)
            {
                // The header without its trailing dots is passed to the password dialog, so "Set
                // user..." becomes "Set user"; no task is created if the dialog returns false.
                if (PasswordWindow.EnterPassword(
                    this.menuItemUserChange.Header.ToString().
                        TrimEnd('.'), out var pwd))
                {
                    new BksTaskSetUser(VisualUtils.FindLogicalParent<
                        TargetOperation>(this).Item, pwd).Enqueue();
                }
            }
            else if (sender == this.menuItemAuthorityService)
            {
                new BksTaskSetAuthority(
                    VisualUtils.FindLogicalParent<TargetOperation>(this).Item,
                    BksControlAuthority.SERVICE).Enqueue();
            }
            else if (sender == this.menuItemAuthorityEthernet)
            {
                new BksTaskSetAuthority(
                    VisualUtils.FindLogicalParent<TargetOperation>(this).Item,
                    BksControlAuthority.ETHERNET).Enqueue();
            }
            else if (sender == this.menuItemAuthorityFieldbus)
            {
                new BksTaskSetAuthority(
                    VisualUtils.FindLogicalParent<TargetOperation>(this).Item,
                    BksControlAuthority.FIELDBUS).Enqueue();
            }
        }

        /// <summary>
        /// Repeated calls while an animation runs do nothing, because the field is non-null until
        /// Completed clears it.
        /// </summary>
        public void Shake()
        {
            if (this.shaking == null)
            {
                this.IsHighlighted = this.IsActive = true;
                // Each cycle moves from -6 to 6 in 100 ms and back, repeated 7 times, so the
                // jitter lasts about 1.4 s; FillBehavior.Stop returns X to its base value
                // afterwards.
                this.shaking = new DoubleAnimation()
                {
                    From = -6,
                    To = 6,
                    Duration = new Duration(TimeSpan.FromMilliseconds(100)),
                    AutoReverse = true,
                    RepeatBehavior = new RepeatBehavior(7),
                    FillBehavior = FillBehavior.Stop
                };

                // Removes the highlight and clears the field so the next Shake can start.
                this.shaking.Completed += (sender, e) =>
                {
                    this.IsHighlighted = this.IsActive = false;
                    this.shaking = null;
                };

                this.RenderTransform.BeginAnimation(
                    TranslateTransform.XProperty, this.shaking);
            }
        }

        #endregion

        #region Data

        const int LEGACY_MAJOR_VERSION = 4;    // Version <= 4 is legacy mode

        private DoubleAnimation shaking;

        #endregion
    }
}
