/*
 * Represents Modbus RTU ports as a communication port holding the byte identifiers it was given;
 * opening, closing and flushing do nothing.
 */
using Selvinex.IO;
using System.IO.Ports;

namespace Melbevex
{
    class ModbusRtuInterface : CommunicationPort
    {
        public byte[] Ports { get; private set; }

        public ModbusRtuInterface(byte[] ports)
            : base(CommunicationPortInterfaceType.Modbus, CommunicationPortInterfaceVendor.RTU, string.Empty)
        {
            Ports = ports;
        }

        protected override void OpenPort() { }
        protected override void ClosePort() { }
        protected override void FlushPort() { }

        public static bool IsAvailable(out byte[] ports)
        {
            // The scan result goes into the out parameter before its length is tested, so callers
            // get it even when it is empty.
            return (ports = RtuModbusScan.GetAvailable()).Length > 0;
        }
    }
}
