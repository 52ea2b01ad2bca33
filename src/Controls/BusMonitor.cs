/*
 * Shows the 16-byte input and output images of a bus module as four 32-bit double words each, both
 * as dash-separated raw bytes and as an 0x-prefixed hexadecimal number. Each displayed value is a
 * read-only dependency property, and the control is its own DataContext, so the XAML bindings read
 * these properties directly. OnModuleChange should run before the update methods so the byte-order
 * flag matches the module's socket, because intel stays false until then. UpdateStatus and
 * UpdateControl each overwrite all eight of their properties from one byte array, and
 * OnCultureChange relabels the static captions.
 */
using Selvinex.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class BusMonitor : IModuleItemControl, ILocalizable
    {
        /// <summary>
        /// Each raw-byte property defaults to the BitConverter text of four zero bytes,
        /// "00-00-00-00", and each Hex property defaults to "0x00000000", so the view shows zeros
        /// before the first update. All sixteen registrations use the same raw and hex pairing:
        /// four status words and four control words.
        /// </summary>
        public static readonly DependencyProperty StatusDoubleWord1Property = DependencyProperty.Register("StatusDoubleWord1", typeof(string), typeof(BusMonitor), new PropertyMetadata(BitConverter.ToString(new byte[4])));
        public static readonly DependencyProperty StatusDoubleWord1HexProperty = DependencyProperty.Register("StatusDoubleWord1Hex", typeof(string), typeof(BusMonitor), new PropertyMetadata(string.Format("0x{0:X8}", 0x00000000)));
        public static readonly DependencyProperty StatusDoubleWord2Property = DependencyProperty.Register("StatusDoubleWord2", typeof(string), typeof(BusMonitor), new PropertyMetadata(BitConverter.ToString(new byte[4])));
        public static readonly DependencyProperty StatusDoubleWord2HexProperty = DependencyProperty.Register("StatusDoubleWord2Hex", typeof(string), typeof(BusMonitor), new PropertyMetadata(string.Format("0x{0:X8}", 0x00000000)));
        public static readonly DependencyProperty StatusDoubleWord3Property = DependencyProperty.Register("StatusDoubleWord3", typeof(string), typeof(BusMonitor), new PropertyMetadata(BitConverter.ToString(new byte[4])));
        public static readonly DependencyProperty StatusDoubleWord3HexProperty = DependencyProperty.Register("StatusDoubleWord3Hex", typeof(string), typeof(BusMonitor), new PropertyMetadata(string.Format("0x{0:X8}", 0x00000000)));
        public static readonly DependencyProperty StatusDoubleWord4Property = DependencyProperty.Register("StatusDoubleWord4", typeof(string), typeof(BusMonitor), new PropertyMetadata(BitConverter.ToString(new byte[4])));
        public static readonly DependencyProperty StatusDoubleWord4HexProperty = DependencyProperty.Register("StatusDoubleWord4Hex", typeof(string), typeof(BusMonitor), new PropertyMetadata(string.Format("0x{0:X8}", 0x00000000)));
        public static readonly DependencyProperty ControlDoubleWord1Property = DependencyProperty.Register("ControlDoubleWord1", typeof(string), typeof(BusMonitor), new PropertyMetadata(BitConverter.ToString(new byte[4])));
        public static readonly DependencyProperty ControlDoubleWord1HexProperty = DependencyProperty.Register("ControlDoubleWord1Hex", typeof(string), typeof(BusMonitor), new PropertyMetadata(string.Format("0x{0:X8}", 0x00000000)));
        public static readonly DependencyProperty ControlDoubleWord2Property = DependencyProperty.Register("ControlDoubleWord2", typeof(string), typeof(BusMonitor), new PropertyMetadata(BitConverter.ToString(new byte[4])));
        public static readonly DependencyProperty ControlDoubleWord2HexProperty = DependencyProperty.Register("ControlDoubleWord2Hex", typeof(string), typeof(BusMonitor), new PropertyMetadata(string.Format("0x{0:X8}", 0x00000000)));
        public static readonly DependencyProperty ControlDoubleWord3Property = DependencyProperty.Register("ControlDoubleWord3", typeof(string), typeof(BusMonitor), new PropertyMetadata(BitConverter.ToString(new byte[4])));
        public static readonly DependencyProperty ControlDoubleWord3HexProperty = DependencyProperty.Register("ControlDoubleWord3Hex", typeof(string), typeof(BusMonitor), new PropertyMetadata(string.Format("0x{0:X8}", 0x00000000)));
        public static readonly DependencyProperty ControlDoubleWord4Property = DependencyProperty.Register("ControlDoubleWord4", typeof(string), typeof(BusMonitor), new PropertyMetadata(BitConverter.ToString(new byte[4])));
        public static readonly DependencyProperty ControlDoubleWord4HexProperty = DependencyProperty.Register("ControlDoubleWord4Hex", typeof(string), typeof(BusMonitor), new PropertyMetadata(string.Format("0x{0:X8}", 0x00000000)));

        /// <summary>
        /// Byte-order flag copied from the socket in OnModuleChange. The update methods pass its
        /// negation to Bytes.Extract for double words 2 to 4. It is false until OnModuleChange
        /// runs, so any earlier update passes true for every word.
        /// </summary>
        private bool intel;

        /// <summary>
        /// The setters are private, so only the update methods change the displayed values, and
        /// SetValue lets WPF bindings see each change.
        /// </summary>
        public string StatusDoubleWord1
        {
            get { return (string)GetValue(StatusDoubleWord1Property); }
            private set { SetValue(StatusDoubleWord1Property, value); }
        }
        public string StatusDoubleWord1Hex
        {
            get { return (string)GetValue(StatusDoubleWord1HexProperty); }
            private set { SetValue(StatusDoubleWord1HexProperty, value); }
        }
        public string StatusDoubleWord2
        {
            get { return (string)GetValue(StatusDoubleWord2Property); }
            private set { SetValue(StatusDoubleWord2Property, value); }
        }
        public string StatusDoubleWord2Hex
        {
            get { return (string)GetValue(StatusDoubleWord2HexProperty); }
            private set { SetValue(StatusDoubleWord2HexProperty, value); }
        }
        public string StatusDoubleWord3
        {
            get { return (string)GetValue(StatusDoubleWord3Property); }
            private set { SetValue(StatusDoubleWord3Property, value); }
        }
        public string StatusDoubleWord3Hex
        {
            get { return (string)GetValue(StatusDoubleWord3HexProperty); }
            private set { SetValue(StatusDoubleWord3HexProperty, value); }
        }
        public string StatusDoubleWord4
        {
            get { return (string)GetValue(StatusDoubleWord4Property); }
            private set { SetValue(StatusDoubleWord4Property, value); }
        }
        public string StatusDoubleWord4Hex
        {
            get { return (string)GetValue(StatusDoubleWord4HexProperty); }
            private set { SetValue(StatusDoubleWord4HexProperty, value); }
        }
        public string ControlDoubleWord1
        {
            get { return (string)GetValue(ControlDoubleWord1Property); }
            private set { SetValue(ControlDoubleWord1Property, value); }
        }
        public string ControlDoubleWord1Hex
        {
            get { return (string)GetValue(ControlDoubleWord1HexProperty); }
            private set { SetValue(ControlDoubleWord1HexProperty, value); }
        }
        public string ControlDoubleWord2
        {
            get { return (string)GetValue(ControlDoubleWord2Property); }
            private set { SetValue(ControlDoubleWord2Property, value); }
        }
        public string ControlDoubleWord2Hex
        {
            get { return (string)GetValue(ControlDoubleWord2HexProperty); }
            private set { SetValue(ControlDoubleWord2HexProperty, value); }
        }
        public string ControlDoubleWord3
        {
            get { return (string)GetValue(ControlDoubleWord3Property); }
            private set { SetValue(ControlDoubleWord3Property, value); }
        }
        public string ControlDoubleWord3Hex
        {
            get { return (string)GetValue(ControlDoubleWord3HexProperty); }
            private set { SetValue(ControlDoubleWord3HexProperty, value); }
        }
        public string ControlDoubleWord4
        {
            get { return (string)GetValue(ControlDoubleWord4Property); }
            private set { SetValue(ControlDoubleWord4Property, value); }
        }
        public string ControlDoubleWord4Hex
        {
            get { return (string)GetValue(ControlDoubleWord4HexProperty); }
            private set { SetValue(ControlDoubleWord4HexProperty, value); }
        }

        public BusMonitor()
        {
            // Creates the named text blocks that OnCultureChange writes to.
            InitializeComponent();

            Localizer.SubscribeCultureChange(this, true);
        }

        /// <summary>
        /// Called through the ILocalizable subscription. Each caption is looked up from its English
        /// and German pair.
        /// </summary>
        public void OnCultureChange()
        {
            textBlockBusInputData.Text = Localizer.GetString(("Input data", "Eingangsdaten"));
            textBlockBusStatusDoubleWord.Text = Localizer.GetString(("Status double word", "Statusdoppelwort"));
            textBlockBusCurrentPosition.Text = Localizer.GetString(("Current position", "Ist-Position"));
            textBlockBusReserved.Text = Localizer.GetString(("Reserved", "Reserviert"));
            textBlockBusDiagnosticsDoubleWord.Text = Localizer.GetString(("Diagnostics double word", "Diagnosedoppelwort"));
            textBlockBusOutputData.Text = Localizer.GetString(("Output data", "Ausgangsdaten"));
            textBlockBusControlDoubleWord.Text = Localizer.GetString(("Control double word", "Steuerdoppelwort"));
            textBlockBusTargetPosition.Text = Localizer.GetString(("Target position", "Soll-Position"));
            textBlockBusTargetVelocity.Text = Localizer.GetString(("Target velocity", "Soll-Geschwindigkeit"));
            textBlockBusGrippingForce.Text = Localizer.GetString(("Gripping force", "Greifkraft"));
        }

        /// <summary>
        /// The module must be a BksModule, because the as-cast yields null for any other type and
        /// reading Socket then throws. Call this whenever the module changes so that later updates
        /// use that socket's byte order.
        /// </summary>
        public void OnModuleChange(ModuleItem item) => intel = (item.Module as BksModule).Socket.HasIntelLittleEndian;

        /// <summary>
        /// Makes the control its own binding source, so the XAML bindings resolve to the dependency
        /// properties above.
        /// </summary>
        private void OnUserControlInitialized(object sender, EventArgs e) => DataContext = this;

        /// <summary>
        /// Expects at least 16 bytes, because BitConverter.ToString throws when offset plus four
        /// runs past the end of the array, and a null array also throws. The raw text keeps the
        /// bytes in array order: bytes 01 02 03 04 at offset 0 give "01-02-03-04".
        /// </summary>
        public void UpdateStatus(byte[] data)
        {
            StatusDoubleWord1 = BitConverter.ToString(data, 0, 4);
            // The first double word always passes true to Bytes.Extract, whatever the socket flag,
            // and it is read as unsigned. BitConverter then reads the extracted bytes in the
            // machine's byte order.
            StatusDoubleWord1Hex = string.Format("0x{0:X8}", BitConverter.ToUInt32(Bytes.Extract(data, 0, 4, true), 0));
            StatusDoubleWord2 = BitConverter.ToString(data, 4, 4);
            // This word is read as signed, but the X8 format prints a negative Int32 as its
            // eight-digit two's-complement pattern. So -1 appears as 0xFFFFFFFF, the same text an
            // unsigned read gives.
            StatusDoubleWord2Hex = string.Format("0x{0:X8}", BitConverter.ToInt32(Bytes.Extract(data, 4, 4, !intel), 0));
            StatusDoubleWord3 = BitConverter.ToString(data, 8, 4);
            StatusDoubleWord3Hex = string.Format("0x{0:X8}", BitConverter.ToInt32(Bytes.Extract(data, 8, 4, !intel), 0));
            StatusDoubleWord4 = BitConverter.ToString(data, 12, 4);
            StatusDoubleWord4Hex = string.Format("0x{0:X8}", BitConverter.ToInt32(Bytes.Extract(data, 12, 4, !intel), 0));
        }

        /// <summary>
        /// Uses the same 16-byte layout and byte-order handling as UpdateStatus, but for the output
        /// image. Every word here, including the first, is read as a signed Int32, which the X8
        /// format prints the same as an unsigned value.
        /// </summary>
        public void UpdateControl(byte[] data)
        {
            ControlDoubleWord1 = BitConverter.ToString(data, 0, 4);
            ControlDoubleWord1Hex = string.Format("0x{0:X8}", BitConverter.ToInt32(Bytes.Extract(data, 0, 4, true), 0));
            ControlDoubleWord2 = BitConverter.ToString(data, 4, 4);
            ControlDoubleWord2Hex = string.Format("0x{0:X8}", BitConverter.ToInt32(Bytes.Extract(data, 4, 4, !intel), 0));
            ControlDoubleWord3 = BitConverter.ToString(data, 8, 4);
            ControlDoubleWord3Hex = string.Format("0x{0:X8}", BitConverter.ToInt32(Bytes.Extract(data, 8, 4, !intel), 0));
            ControlDoubleWord4 = BitConverter.ToString(data, 12, 4);
            ControlDoubleWord4Hex = string.Format("0x{0:X8}", BitConverter.ToInt32(Bytes.Extract(data, 12, 4, !intel), 0));
        }
    }
}
