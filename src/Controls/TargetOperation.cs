/*
 * A three-column layout whose star widths survive restarts. On initialization it reads three
 * numbers from App.Settings.TargetOperation and applies them as left, center and right widths.
 * Each width change of the center panel writes the current widths back in the same order.
 * OnModuleChange keeps the current module item and refreshes its summary, and a completion from
 * the left panel is passed on as this control's Completed event.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class TargetOperation : UserControl, IModuleItemControl
    {
        public ModuleItem Item { get; set; }
        public event EventHandler<EventArgs> Completed;
        public TargetOperation()
        {
            InitializeComponent();
        }
        public void OnModuleChange(ModuleItem item)
        {
            Item = item;
            item.Summary.Refresh();
        }
        void OnUserControlInitialized(object sender, EventArgs e)
        {
            // Settings are skipped in the designer so the design surface does not use
            // App.Settings.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                string[] words = Selvinex.Common.Strings.GetWords(App.Settings.TargetOperation);
                // All three words must parse, or the widths from markup are kept; words after the
                // third are ignored. For example, "1 2 1" gives 1*, 2* and 1*.
                if (words.Length >= 3)
                {
                    // Invariant culture keeps the decimal point as '.', so "1.5" reads the same
                    // under German settings, matching how the widths are saved.
                    if (double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double left))
                    {
                        if (double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double center))
                        {
                            if (double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double right))
                            {
                                columnDefinitionLeft.Width = new GridLength(left, GridUnitType.Star);
                                columnDefinitionCenter.Width = new GridLength(center, GridUnitType.Star);
                                columnDefinitionRight.Width = new GridLength(right, GridUnitType.Star);
                            }
                        }
                    }
                }
            }
        }
        void OnLeftPanelCompleted(object sender, EventArgs e)
        {
            // The event is raised again with this control as sender, so listeners don't need to
            // know about the inner left panel.
            Completed?.Invoke(this, new EventArgs());
        }
        void OnCenterPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width changes are saved; a change in height alone leaves the stored widths
            // untouched.
            if (!DesignerProperties.GetIsInDesignMode(this) && e.WidthChanged)
            {
                App.Settings.TargetOperation = Selvinex.Common.Strings.WordSequence
                (
                    columnDefinitionLeft.Width.Value.ToString(CultureInfo.InvariantCulture),
                    columnDefinitionCenter.Width.Value.ToString(CultureInfo.InvariantCulture),
                    columnDefinitionRight.Width.Value.ToString(CultureInfo.InvariantCulture)
                );
            }
        }
    }
}
