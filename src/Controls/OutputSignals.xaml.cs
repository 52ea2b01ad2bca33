/*
 * Builds one panel per output signal from the application's single embedded .dbc resource, lets
 * the user enter each value, and sends the combined CAN frame. Signals with the flash data output
 * identifier are left out. Of the rest, each signal sent by "Master" with at least one value gets
 * a collapsible box, in Identifier order, holding a list of OutputValue editors and a send button.
 * The button's Tag holds that signal's OutputValue array: the editor handlers use it to enable the
 * button, and the click handler uses it to build the frame. Each editor finds its OutputValue
 * through its DataContext.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melbevex.Controls
{
    public partial class OutputSignals : UserControl, ILocalizable
    {
        #region Fields
        /// <summary>
        /// Every OutputValue from all boxes; used to update text hints and to find the values that
        /// share a signal.
        /// </summary>
        private readonly List<OutputValue> values = new List<OutputValue>();
        #endregion

        #region Constructor
        public OutputSignals()
        {
            InitializeComponent();

            // The designer skips loading, so the panel stays empty there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Single requires exactly one resource ending in .dbc.
                List<DbcSignal> signals = new List<DbcSignal>(DbcSignal.Load(Utils.FindResources(Assembly.GetExecutingAssembly(), ".dbc").Single()));
                signals.RemoveAll(i => i.Identifier == ServiceConnection.FLASH_ID_DATA_OUTPUT);

                foreach (DbcSignal signal in signals.FindAll(i => i.Sender == "Master" && i.Values.Length > 0).OrderBy(i => i.Identifier))
                {
                    RoundButton button = new RoundButton() { Glyph = char.ConvertFromUtf32(0xE724), Margin = new Thickness(6) };

                    OutputValue[] outputs = new OutputValue[signal.Values.Length];
                    for (int i = 0; i < signal.Values.Length; i++)
                    {
                        outputs[i] = new OutputValue(signal.Values[i], button);
                    }

                    StackPanel panel = new StackPanel();
                    panel.Children.Add(new ListBox() { ItemsSource = outputs });

                    button.Tag = outputs;
                    button.Click += OnButtonClick;
                    panel.Children.Add(button);

                    // The open or closed state comes from settings for each identifier, and every
                    // box after the first gets a 12-unit gap above it.
                    CollapsibleBox box = new CollapsibleBox()
                    {
                        Header = string.Format("ID 0x{0:X3}: {1}", signal.Identifier, signal.Name),
                        Mode = App.Settings.GetSignalGroupValue(signal.Identifier) ? CollapsibleBoxMode.Opened : CollapsibleBoxMode.Closed,
                        Margin = new Thickness(0, stackPanel.Children.Count > 0 ? 12 : 0, 0, 0),
                        Tag = signal,
                        Content = panel
                    };
                    box.CollapseChanged += OnCollapsibleBoxCollapseChanged;

                    stackPanel.Children.Add(box);

                    values.AddRange(outputs);
                }
            }

            Localizer.SubscribeCultureChange(this, true);
        }
        #endregion

        #region Event handler (ILocalizable)
        public void OnCultureChange()
        {
            // update button caption and tool tip
            foreach (CollapsibleBox box in stackPanel.Children)
            {
                // Each box's StackPanel holds exactly one RoundButton, the send button added in
                // the constructor.
                RoundButton button = (box.Content as StackPanel).FindLogicalChildren<RoundButton>().Single();

                button.Caption = Localizer.GetString(("Send", "Senden"));
                button.ToolTip = Localizer.GetString(("Send message", "Botschaft senden"));
            }

            // update output value text hints
            values.ForEach(i => i.TextHintEmpty = Localizer.GetString(("No input", "Keine Eingabe")));
        }
        #endregion

        #region Event handlers (visual)
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // When the width is reported to cross 210, the buttons switch between a 140-wide
            // captioned form and an 80-wide form without caption.
            if (sizeInfo.WidthChangedOverThreshold(210, out bool wide))
            {
                foreach (CollapsibleBox box in stackPanel.Children)
                {
                    RoundButton button = (box.Content as StackPanel).FindLogicalChildren<RoundButton>().Single();

                    button.Width = wide ? 140 : 80;
                    button.IsCaptionVisible = wide;
                }
            }
        }
        #endregion

        #region Event handler (collapsible box)
        private void OnCollapsibleBoxCollapseChanged(object sender, EventArgs e)
        {
            // Stores the box's new open state under its signal identifier.
            App.Settings.SetSignalGroupValue(((sender as CollapsibleBox).Tag as DbcSignal).Identifier, (sender as CollapsibleBox).Mode == CollapsibleBoxMode.Opened);
        }
        #endregion

        #region Event handlers (output value control)
        private void OnDropDownInitialized(object sender, EventArgs e)
        {
            // initialize drop-down box selections
            OutputValue output = (sender as FrameworkElement).DataContext as OutputValue;

            // One-bit values get false and true entries, so index 0 means 0 and index 1 means 1.
            // Wider values list the key names in Keys order, so the selected index also picks the
            // Keys entry. The first entry starts selected.
            if (output.HasValueList)
            {
                if (output.Definition.Size == 1)
                {
                    (sender as DropDown).Items.Add(Localizer.GetBooleanString(false));
                    (sender as DropDown).Items.Add(Localizer.GetBooleanString(true));
                }
                else
                {
                    foreach (KeyValuePair<int, string> key in output.Definition.Keys)
                    {
                        (sender as DropDown).Items.Add(key.Value);
                    }
                }

                (sender as DropDown).SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Turns the chosen entry into this value's bit pattern, then enables the send button only
        /// when every value of the same signal has a Frame.
        /// </summary>
        private void OnDropDownSelectionChanged(object sender, EventArgs e)
        {
            OutputValue output = (sender as FrameworkElement).DataContext as OutputValue;

            if (output.HasValueList)
            {
                // convert to candata
                if (output.Definition.Size == 1)
                {
                    // Places the value at the signal's start bit. Example: Start 12 with true
                    // selected gives 1 << 12 = 0x1000.
                    output.Frame = ((ulong)((sender as DropDown).SelectedIndex == 0 ? 0 : 1)) << output.Definition.Start;
                }
                else
                {
                    // The int key becomes four bytes, is padded with zeros to eight and is read
                    // back as a ulong before the shift. On a little-endian machine a key of -1
                    // therefore gives 0xFFFFFFFF rather than a sign-extended value.
                    byte[] candata = BitConverter.GetBytes(output.Definition.Keys[(sender as DropDown).SelectedIndex].Key);
                    Array.Resize(ref candata, 8);

                    output.Frame = BitConverter.ToUInt64(candata, 0) << output.Definition.Start;
                }

                // update button availability
                output.Button.IsEnabled = values.FindAll(i => i.Definition.Signal == output.Definition.Signal).TrueForAll(i => i.Frame.HasValue);
            }
        }

        /// <summary>
        /// Text editors start at "0"; drop-downs are left alone here.
        /// </summary>
        private void OnTextEditInitialized(object sender, EventArgs e)
        {
            if (!(((sender as FrameworkElement).DataContext as OutputValue).HasValueList))
            {
                (sender as TextEdit).Text = 0.ToString();
            }
        }

        private void OnTextEditTextChanged(object sender, EventArgs e)
        {
            OutputValue output = (sender as FrameworkElement).DataContext as OutputValue;

            if (!output.HasValueList)
            {
                // SetValue turns the text into this value's Frame, and the button then stays
                // disabled while any value of the signal has no Frame.
                output.SetValue((sender as TextEdit).Text);

                // update button availability
                output.Button.IsEnabled = values.FindAll(i => i.Definition.Signal == output.Definition.Signal).TrueForAll(i => i.Frame.HasValue);
            }
        }

        /// <summary>
        /// Return acts like clicking the send button, but only while the button is enabled.
        /// </summary>
        private void OnEnterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OutputValue output = (sender as FrameworkElement).DataContext as OutputValue;

                if (output.Button.IsEnabled)
                {
                    OnButtonClick(output.Button, new RoutedEventArgs());
                }
            }
        }

        /// <summary>
        /// ORs the bit parts of all of the button's values into one 64-bit payload, reading each
        /// Frame.Value, so every part must be set. It then queues a send task for the item of the
        /// enclosing TargetOperation, using the signal's identifier and Dlc.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // merge frame
            ulong frame = 0;
            Array.ForEach((sender as RoundButton).Tag as OutputValue[], i => frame |= i.Frame.Value);

            // send signal
            DbcSignal signal = ((sender as RoundButton).Tag as OutputValue[])[0].Definition.Signal;
            new BksTaskSendSignal(this.FindLogicalParent<TargetOperation>().Item, signal, new Selvinex.IO.CanFrame(signal.Identifier, (int)signal.Dlc, (int)signal.Dlc, frame)).Enqueue();
        }
        #endregion

        #region Event handlers (value control tool tip)
        /// <summary>
        /// Builds the tool tip as it opens, from the value shown by the enclosing ListBoxItem:
        /// start bit, bit size, signed, enumeration and data type, each with a localized label.
        /// </summary>
        private void OnItemToolTipOpening(object sender, ToolTipEventArgs e)
        {
            OutputValue value = (((sender as FrameworkElement).TemplatedParent as ListBoxItem).Content as OutputValue);

            (sender as FrameworkElement).ToolTip = string.Format
            (
                "{0}: {1}\n{2}: {3}\n{4}: {5}\n{6}: {7}\n{8}: {9}",
                Localizer.GetString(("Start bit", "Startbit")), value.Start,
                Localizer.GetString(("Bit size", "Bitlänge")), value.Size,
                Localizer.GetString(("Signed", "Vorzeichen")), Localizer.GetBooleanString(value.Sign),
                Localizer.GetString(("Enumeration", "Enumeration")), Localizer.GetBooleanString(value.Enumeration),
                Localizer.GetString(("Data type", "Datentyp")), value.Type
            );
        }
        #endregion
    }
}
