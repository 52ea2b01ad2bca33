/*
 * Keeps five on/off flags for message categories, loads them from App.Settings.MessageFilter when
 * the button is initialized, and shows them as checkable menu items when the button is clicked.
 * After every menu click it saves them back. The flags array is the only state: the menu checks
 * are copied from it each time the menu opens rather than bound, and the public State properties
 * read it directly.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaction logic for FilterMenu.xaml
    /// </summary>
    public partial class FilterMenu : BarButton, Selvinex.Common.ILocalizable
    {
        /// <summary>
        /// Index order is 0 common, 1 interaction, 2 error, 3 output, 4 input, used alike by the
        /// State properties, the menu items and the settings string; by default the first three are
        /// on.
        /// </summary>
        private bool[] states = new bool[] { true, true, true, false, false };

        public bool StateCommon => states[0];
        public bool StateInteraction => states[1];
        public bool StateError => states[2];
        public bool StateOutput => states[3];
        public bool StateInput => states[4];

        public FilterMenu()
        {
            InitializeComponent();
            Selvinex.Common.Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            menuItemCommon.Header = Selvinex.Common.Localizer.GetString(("Common events", "Allgemeine Ereignisse"));
            menuItemInteraction.Header = Selvinex.Common.Localizer.GetString(("Interaction with module", "Interaktion mit Modul"));
            menuItemError.Header = Selvinex.Common.Localizer.GetString(("Errors and warnings", "Fehler und Warnungen"));
            menuItemOutput.Header = Selvinex.Common.Localizer.GetString(("Outgoing data", "Ausgehende Daten"));
            menuItemInput.Header = Selvinex.Common.Localizer.GetString(("Incoming data", "Eingehende Daten"));
            menuItemOn.Header = Selvinex.Common.Localizer.GetString(("Enable all", "Alle aktivieren"));
            menuItemOff.Header = Selvinex.Common.Localizer.GetString(("Disable all", "Alle deaktivieren"));
        }

        #region GUI Events

        /// <summary>
        /// The setting holds five boolean words such as "True True True False False"; with any
        /// other word count the defaults stay. A word bool.TryParse cannot read sets its flag to
        /// false, because TryParse writes false on failure.
        /// </summary>
        private void OnButtonInitialized(object sender, EventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var swaps = Selvinex.Common.Strings.GetWords(App.Settings.MessageFilter);
                if (swaps.Length == 5)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        bool.TryParse(swaps[i], out states[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the flags into the menu items before every opening, so the checks also reflect
        /// earlier Enable all or Disable all clicks.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            menuItemCommon.IsChecked = states[0];
            menuItemInteraction.IsChecked = states[1];
            menuItemError.IsChecked = states[2];
            menuItemOutput.IsChecked = states[3];
            menuItemInput.IsChecked = states[4];

            VisualUtils.ShowContextMenu(this);
        }

        /// <summary>
        /// Toggles the clicked category's flag, or replaces the array with an equally long one of
        /// all true or all false values, then persists the result.
        /// </summary>
        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (sender == menuItemCommon)
            {
                states[0] = !states[0];
            }
            else if (sender == menuItemInteraction)
            {
                states[1] = !states[1];
            }
            else if (sender == menuItemError)
            {
                states[2] = !states[2];
            }
            else if (sender == menuItemOutput)
            {
                states[3] = !states[3];
            }
            else if (sender == menuItemInput)
            {
                states[4] = !states[4];
            }
            else if (sender == menuItemOn)
            {
                states = Enumerable.Repeat(true, states.Length).ToArray();
            }
            else if (sender == menuItemOff)
            {
                states = Enumerable.Repeat(false, states.Length).ToArray();
            }

            // string.Join writes bool.ToString values, e.g. "True False True False False", the
            // same form OnButtonInitialized parses back case-insensitively.
            App.Settings.MessageFilter = string.Join(" ", states);
        }

        #endregion
    }
}
