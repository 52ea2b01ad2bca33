/*
 * Pseudo port listing the RTU ports found by a scan; opening, closing and flushing do nothing.
 */
namespace Melbevex
{
    using Selvinex.IO;

    internal class ModbusRtuSelection : CommunicationPort
    {
        public byte[] Ports { get; private set; }

        public ModbusRtuSelection(byte[] ports) : base(CommunicationPortInterfaceType.Modbus, CommunicationPortInterfaceVendor.RTU, string.Empty) {
            this.Ports = ports;
        }

        protected override void OpenPort() {
        }

        protected override void ClosePort() {
        }

        protected override void FlushPort() {
        }

        /// <summary>
        /// Stores the scan result in ports and returns true when at least one was found.
        /// </summary>
        public static bool IsAvailable(out byte[] ports) {
            return (ports = RtuModbusScan.GetAvailable()).Length > 0;
        }
    }
}
