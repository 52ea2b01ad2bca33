/*
 * Builds one collapsible list per input signal from the embedded DBC resource, once, at
 * construction. It then refreshes the listed values from module frames. The constructor also keeps
 * every created InputValue in a field, so UpdateSignals can route each received frame to the
 * values of its identifier. The collapse handler stores each group's open state in the settings,
 * keyed by signal identifier.
 */
using System.Windows;
using System.Windows.Controls;
using Selvinex.BKS;
using System.Collections.Generic;
using System.Linq;
using Selvinex.Common;
using System;
using System.Reflection;
using System.ComponentModel;

namespace Melbevex.Controls
{
    /// <summary>
    ///  Input signals list.
    /// </summary>
    public partial class InputSignals : UserControl
    {
        /// <summary>
        /// Flat list of the values of all groups, filled only by the constructor and searched by
        /// UpdateSignals.
        /// </summary>
        private readonly List<InputValue> values = new List<InputValue>();

        public InputSignals()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Single requires exactly one embedded resource ending in .dbc and throws if there
                // is none or more than one.
                List<DbcSignal> signals = new List<DbcSignal>(DbcSignal.Load(Selvinex.Common.Utils.FindResources(Assembly.GetExecutingAssembly(), ".dbc").Single()));
                // Four service frame identifiers are removed so they never get a group here.
                signals.RemoveAll(i => i.Identifier == ServiceConnection.FRAME_ID_TEXT_INPUT || i.Identifier == ServiceConnection.FRAME_ID_PARAMETER_INFO || i.Identifier == ServiceConnection.FRAME_ID_PARAMETER_DATA || i.Identifier == ServiceConnection.FLASH_ID_DATA_INPUT);
                // Only signals whose sender is BKS and that define at least one value get a group,
                // in ascending identifier order.
                foreach (DbcSignal signal in signals.FindAll(i => i.Sender == "BKS" && i.Values.Length > 0).OrderBy(i => i.Identifier))
                {
                    InputValue[] values = new InputValue[signal.Values.Length];
                    for (int i = 0; i < signal.Values.Length; i++)
                        values[i] = new InputValue(signal.Values[i]);
                    // The header shows the identifier as at least three hex digits, so identifier
                    // 0x12 gives "ID 0x012: name". Every group after the first gets a 12 pixel top
                    // gap, and Tag keeps the signal for the collapse handler.
                    CollapsibleBox item = new CollapsibleBox
                    {
                        Header = string.Format("ID 0x{0:X3}: {1}", signal.Identifier, signal.Name),
                        Mode = App.Settings.GetSignalGroupValue(signal.Identifier) ? CollapsibleBoxMode.Opened : CollapsibleBoxMode.Closed,
                        Margin = new Thickness(0, stackPanel.Children.Count > 0 ? 12 : 0, 0, 0),
                        Tag = signal,
                        Content = new ListBox { ItemsSource = values },
                    };
                    item.CollapseChanged += OnCollapsibleBoxCollapseChanged;
                    stackPanel.Children.Add(item);
                    // The local array shadows the field, hence the explicit this.values.
                    this.values.AddRange(values);
                }
            }
        }
        private void OnCollapsibleBoxCollapseChanged(object sender, EventArgs e)
        {
            App.Settings.SetSignalGroupValue((((sender as CollapsibleBox).Tag as DbcSignal).Identifier), (sender as CollapsibleBox).Mode == CollapsibleBoxMode.Opened);
        }
        private void OnItemToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The tooltip is rebuilt on every opening from the InputValue behind the hovered list
            // item, so its labels follow the current language.
            InputValue value = (((sender as FrameworkElement).TemplatedParent as ListBoxItem).Content as InputValue);
            (sender as FrameworkElement).ToolTip = string.Format("{0}: {1}\n{2}: {3}\n{4}: {5}\n{6}: {7}\n{8}: {9}",
                Localizer.GetString(("Start bit", "Startbit")), value.Start,
                Localizer.GetString(("Bit size", "Bitlänge")), value.Size,
                Localizer.GetString(("Signed", "Vorzeichen")), Localizer.GetBooleanString(value.Sign),
                Localizer.GetString(("Enumeration", "Enumeration")), Localizer.GetBooleanString(value.Enumeration),
                Localizer.GetString(("Data type", "Datentyp")), value.Type);
        }

        public void UpdateSignals(BksModuleService module)
        {
            // Each taken frame overwrites the Frame of every value whose signal has the same
            // identifier. A value raises a change only when its frame actually differs.
            foreach (Selvinex.IO.CanFrame signal in module.TakeSignals())
                values.FindAll(i => i.Definition.Signal.Identifier == signal.Identifier).ForEach(i => i.Frame = signal.Value);
        }
    }
}
