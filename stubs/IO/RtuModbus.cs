// Stands in for the maker's IO library (replacement written for this project): the Modbus RTU serial line over System.IO.Ports.
namespace Selvinex.IO
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO.Ports;


	/// <summary>
	/// The baud rates offered for a Modbus RTU line; each value is the rate itself.
	/// </summary>
	public enum RtuModbusBaudRate
	{
		Baud9600 = 9600,
		Baud19200 = 19200,
		Baud38400 = 38400,
		Baud57600 = 57600,
		Baud115200 = 115200
	}


	/// <summary>
	/// A Modbus RTU line on a serial port: 8 data bits, even parity and one stop bit, the Modbus
	/// default.
	/// </summary>
	public class RtuModbus : FlowPort
	{
		private readonly SerialPort serial;

		public byte Com { get; private set; }
		public RtuModbusBaudRate Rate { get; private set; }

		/// <summary>
		/// The channel is the COM port and its rate, e.g. COM3:115200.
		/// </summary>
		public RtuModbus(byte com, RtuModbusBaudRate rate) : base(CommunicationPortInterfaceType.Modbus, CommunicationPortInterfaceVendor.RTU, $"COM{com}:{(int)rate}") {
			this.Com = com;
			this.Rate = rate;
			this.serial = new SerialPort($"COM{com}", (int)rate, Parity.Even, 8, StopBits.One);
		}

		protected override void OpenPort() {
			this.serial.Open();
		}

		protected override void ClosePort() {
			this.serial.Close();
		}

		protected override void FlushPort() {
			this.serial.DiscardInBuffer();
			this.serial.DiscardOutBuffer();
		}

		public override void Send(byte[] data) {
			this.serial.Write(data, 0, data.Length);
			this.Raise(new SendEvent(this, data));
		}

		/// <summary>
		/// Does not wait: false, with data null, when no byte has arrived.
		/// </summary>
		public override bool Receive(int max, out byte[] data) {
			data = null;
			int count = Math.Min(this.serial.BytesToRead, max);
			if (count <= 0) {
				return false;
			}
			data = new byte[count];
			count = this.serial.Read(data, 0, count);
			Array.Resize(ref data, count);
			this.Raise(new ReceiveEvent(this, data));
			return true;
		}
	}


	public static class RtuModbusScan
	{
		/// <summary>
		/// The numbers of the machine's COM ports, in ascending order.
		/// </summary>
		public static byte[] GetAvailable() {
			var result = new List<byte>();
			foreach (string name in SerialPort.GetPortNames()) {
				if (name.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && byte.TryParse(name.Substring(3), NumberStyles.None, CultureInfo.InvariantCulture, out byte com) && !result.Contains(com)) {
					result.Add(com);
				}
			}
			result.Sort();
			return result.ToArray();
		}
	}
}
