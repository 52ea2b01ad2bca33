// Stands in for the maker's BKS library (replacement written for this project): the socket of a module on a Modbus RTU
// line. Like every BksSocket it works on ONE simulated module that it holds, not on the device at the slave address;
// only the Modbus CRC is the real one.
namespace Selvinex.BKS
{
	using System.Collections.Generic;
	using Selvinex.Common;
	using Selvinex.IO;


	/// <summary>
	/// A socket that addresses its module by Modbus slave ID; the module answers only while its slave_id is that ID.
	/// </summary>
	public class RtuSocket : BksSocket
	{
		/// <summary>
		/// The slave ID this socket addresses.
		/// </summary>
		public byte Slave { get; private set; }

		public RtuSocket(RtuModbus port, byte slave)
			: base(port, BksControlAuthority.FIELDBUS, new SimulatedModule(true, new Dictionary<BksParameterCode, byte[]> { { BksParameterCode.slave_id, new[] { slave } } })) {
			this.Slave = slave;
		}

		protected override bool Answers => this.Module.SlaveId == this.Slave;

		public static ushort CalculateCrc(byte[] data) {
			return CalculateCrc(data, 0, data.Length);
		}

		/// <summary>
		/// The Modbus CRC-16 of count bytes from offset (polynomial 0xA001 reflected, start 0xFFFF); it goes on the line
		/// little-endian after the data.
		/// </summary>
		public static ushort CalculateCrc(byte[] data, int offset, int count) {
			ushort crc = 0xFFFF;
			for (int i = offset; i < offset + count; i++) {
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
			}
			return crc;
		}

		public override string ToString() {
			return Strings.WordSequence(base.ToString(), this.Slave);
		}
	}
}
