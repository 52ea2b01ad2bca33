/*
 * A modal dialog for editing a device's network configuration. The constructor fills the labels,
 * the DHCP drop-down and the six text fields from the given settings, then subscribes to text
 * changes. Each edit revalidates all five address fields, and only when every one is a dotted quad
 * does it replace Input with a new configuration and enable the accept button. The caller reads
 * Input after the dialog is accepted.
 */
using Selvinex.Common;
using Selvinex.IO;
using System;
using System.Net;
using System.Windows;

namespace Melbevex.Controls
{
    public partial class NetworkSettingsWindow : ZoomableWindow
    {
        /// <summary>
        /// Starts as the object passed in; each valid edit replaces it with a new instance rather
        /// than changing the old one.
        /// </summary>
        public HmsHicpDeviceConfiguration Input { get; private set; }

        public NetworkSettingsWindow(string title, HmsHicpDeviceConfiguration settings)
        {
            Input = settings;
            this.InitializeComponent();
            // Needs MainWindow.Current to be set, because both the owner and the zoom ratio come
            // from it.
            Owner = MainWindow.Current;
            ZoomRatio = MainWindow.Current.ZoomRatio;
            Title = title;
            textBlockDhcpEnabled.Text = Localizer.GetString(("DHCP enabled", "DHCP aktiviert"));
            textBlockIpAddress.Text = Localizer.GetString(("IP address", "IP-Adresse"));
            textBlockSubnetMask.Text = Localizer.GetString(("Subnet mask", "Subnetzmaske"));
            textBlockDefaultGateway.Text = Localizer.GetString(("Default gateway", "Standardgateway"));
            textBlockPrimaryDns.Text = Localizer.GetString(("Primary DNS server", "Bevorzugter DNS-Server"));
            textBlockSecondaryDns.Text = Localizer.GetString(("Secondary DNS server", "Alternativer DNS-Server"));
            textBlockHostName.Text = Localizer.GetString(("Host name (optional)", "Hostname (optional)"));
            roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_ACCEPT);
            roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
            // The order gives index 0 for false and 1 for true, which lets indexes and booleans
            // convert directly both ways.
            dropDownDhcpEnabled.Items.Add(Localizer.GetBooleanString(false));
            dropDownDhcpEnabled.Items.Add(Localizer.GetBooleanString(true));
            textEditIpAddress.Text = Input.IpAddress.ToString();
            textEditSubnetMask.Text = Input.SubnetMask.ToString();
            textEditDefaultGateway.Text = Input.DefaultGateway.ToString();
            textEditPrimaryDns.Text = Input.PrimaryDns.ToString();
            textEditSecondaryDns.Text = Input.SecondaryDns.ToString();
            textEditHostName.Text = Input.HostName.ToString();
            // Subscribing after the fields are filled keeps the initial values from running the
            // validator.
            textEditIpAddress.TextChanged += OnTextEditTextChanged;
            textEditSubnetMask.TextChanged += OnTextEditTextChanged;
            textEditDefaultGateway.TextChanged += OnTextEditTextChanged;
            textEditPrimaryDns.TextChanged += OnTextEditTextChanged;
            textEditSecondaryDns.TextChanged += OnTextEditTextChanged;
            textEditHostName.TextChanged += OnTextEditTextChanged;
            // Convert.ToByte maps false to 0 and true to 1, selecting the matching drop-down
            // entry.
            dropDownDhcpEnabled.SelectedIndex = Convert.ToByte(Input.DhcpEnabled);
        }

        private void OnTextEditTextChanged(object sender, EventArgs e)
        {
            if (textEditIpAddress.Text.Split(new char[] { '.' }).Length == 4 && IPAddress.TryParse(textEditIpAddress.Text, out IPAddress ipAddress) &&
                textEditSubnetMask.Text.Split(new char[] { '.' }).Length == 4 && IPAddress.TryParse(textEditSubnetMask.Text, out IPAddress subnetMask) &&
                textEditDefaultGateway.Text.Split(new char[] { '.' }).Length == 4 && IPAddress.TryParse(textEditDefaultGateway.Text, out IPAddress defaultGateway) &&
                textEditPrimaryDns.Text.Split(new char[] { '.' }).Length == 4 && IPAddress.TryParse(textEditPrimaryDns.Text, out IPAddress primaryDns) &&
                textEditSecondaryDns.Text.Split(new char[] { '.' }).Length == 4 && IPAddress.TryParse(textEditSecondaryDns.Text, out IPAddress secondaryDns))
            {
                Input = new HmsHicpDeviceConfiguration()
                {
                    DhcpEnabled = Convert.ToBoolean(dropDownDhcpEnabled.SelectedIndex),
                    IpAddress = ipAddress,
                    SubnetMask = subnetMask,
                    DefaultGateway = defaultGateway,
                    PrimaryDns = primaryDns,
                    SecondaryDns = secondaryDns,
                    HostName = textEditHostName.Text.Trim()
                };
                roundButtonOk.IsEnabled = true;
            }
            else
                roundButtonOk.IsEnabled = false;
        }
        private void OnDropDownSelectionChanged(object sender, EventArgs e)
        {
            // The address fields are editable only when index 0 (DHCP off) is selected.
            textEditSecondaryDns.IsEnabled = textEditPrimaryDns.IsEnabled = textEditDefaultGateway.IsEnabled = textEditSubnetMask.IsEnabled = textEditIpAddress.IsEnabled = (sender as DropDown).SelectedIndex == 0;
            // Revalidating here makes Input take the new DhcpEnabled value, or disables the button
            // when the addresses do not parse.
            OnTextEditTextChanged(null, null);
        }
        /// <summary>
        /// Setting DialogResult closes the modal dialog and reports acceptance.
        /// </summary>
        private void OnButtonClickOk(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
