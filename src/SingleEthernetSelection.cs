/*
 * Ethernet pseudo port with an empty channel whose open, close and flush do nothing; PortScan
 * lists it beside the generic Ethernet port.
 */
namespace Melbevex
{
    using Selvinex.IO;

    internal class SingleEthernetSelection : CommunicationPort
    {
        public SingleEthernetSelection() : base(CommunicationPortInterfaceType.Ethernet, CommunicationPortInterfaceVendor.SELVINEX, string.Empty) {
        }

        protected override void OpenPort() {
        }

        protected override void ClosePort() {
        }

        protected override void FlushPort() {
        }
    }
}
