/*
 * Shows one communication port as a localizable list entry. The constructor sorts the port into
 * one of three roles, each stored as a dependency property: an entry that opens a dialog, an entry
 * that opens a menu, or a plain port that can be opened and closed. It then builds the display
 * text. OnCultureChange rebuilds that text from the port's concrete type whenever the language
 * changes. The tooltip handler picks its hint from the role flags, and for plain ports it also
 * uses IsActive, which is the only flag set from outside the control.
 */
using System.Windows;
using System.Windows.Controls;

using Selvinex;
using Selvinex.Common;
using Selvinex.IO;

namespace Melbevex.Controls
{
    public partial class PortItem : UserControl, ILocalizable
    {
        public PortItem(CommunicationPort port)
        {
            Port = port;
            // The branches are exclusive, so exactly one of HasDialog, HasMenu or IsPort becomes
            // true. The private setters mean these flags never change after construction.
            if (port is SingleEthernetSelection)
            {
                HasDialog = true;
            }
            else if (port is ModbusRtuSelection)
            {
                HasMenu = true;
            }
            else
            {
                IsPort = true;
            }

            InitializeComponent();
            OnCultureChange();
        }

        public void OnCultureChange()
        {
            // The type tests run in order and the first match wins. A port type that passes more
            // than one test gets the text of the earliest test it passes.
            if (Port is CanPort)
            {
                Text = $@"Service {Port.Type} {Port.Vendor} {Port.Channel}";
            }
            else if (Port is ProfinetPort)
            {
                Text = $@"Profinet {Port.Vendor} {Port.Channel}";
            }
            else if (Port is EthernetipPort)
            {
                Text = $@"EtherNet/IP™ {Port.Vendor} {Port.Channel}";
            }
            else if (Port is EthercatPort)
            {
                Text = $@"EtherCAT {Port.Vendor} {Port.Channel}";
            }
            else if (Port is IolinkPort)
            {
                Text = $@"IO-Link {Port.Vendor} {Port.Channel}";
            }
            else if (Port is SingleEthernetPort s)
            {
                // Host is read through the pattern variable s, which has the SingleEthernetPort
                // type, because the code never reads it from Port.
                Text = $@"Ethernet {s.Host}";
            }            
            else if (Port is GenericEthernet)
            {
                Text = "Ethernet Autoscan";
            }
            else if (Port is SingleEthernetSelection)
            {
                // Only this label and the ToString fallback can differ from the fixed labels
                // above. The tuple passed to Localizer.GetString holds the English text first and
                // the German text second.
                Text = Localizer.GetString(("Connect IP address...", "IP-Adresse verbinden..."));
            }
            else
            {
                Text = Port.ToString();
            }
        }

        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (IsPort)
            {
                // The hint is chosen when the tooltip opens, so it always matches the current
                // IsActive state: "close" while active, "open" otherwise.
                ToolTip = Localizer.GetString(IsActive ? ("Click to close the communication", "Klicken zum Schließen der Kommunikation") : ("Click to open the communication", "Klicken zum Öffnen der Kommunikation"));
            }
            else if (HasDialog)
            {
                ToolTip = Localizer.GetString(("Click to open the selection dialog", "Klicken zum Öffnen des Auswahldialogs"));
            }
            else if (HasMenu)
            {
                ToolTip = Localizer.GetString(("Click to open the selection menu", "Klicken zum Öffnen des Auswahlmenüs"));
            }
        }

        public CommunicationPort Port { get; private set; }
        /// <summary>
        /// Text is written only by OnCultureChange, through the private setter.
        /// </summary>
        public string Text { get { return (string)GetValue(TextProperty); } private set { SetValue(TextProperty, value); } }
        public bool IsActive { get { return (bool)GetValue(IsActiveProperty); } set { SetValue(IsActiveProperty, value); } }
        public bool IsPort { get { return (bool)GetValue(IsPortProperty); } private set { SetValue(IsPortProperty, value); } }
        public bool HasDialog { get { return (bool)GetValue(HasDialogProperty); } private set { SetValue(HasDialogProperty, value); } }
        public bool HasMenu { get { return (bool)GetValue(HasMenuProperty); } private set { SetValue(HasMenuProperty, value); } }

        /// <summary>
        /// No default metadata is given, so Text starts as null and the flags start as false until
        /// the constructor sets them.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PortItem));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(PortItem));
        public static readonly DependencyProperty IsPortProperty = DependencyProperty.Register("IsPort", typeof(bool), typeof(PortItem));
        public static readonly DependencyProperty HasDialogProperty = DependencyProperty.Register("HasDialog", typeof(bool), typeof(PortItem));
        public static readonly DependencyProperty HasMenuProperty = DependencyProperty.Register("HasMenu", typeof(bool), typeof(PortItem));
    }
}
