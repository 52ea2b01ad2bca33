// Stands in for the maker's IO library (replacement written for this project): the base of fieldbus master ports and their slaves.
namespace Selvinex.IO
{
	using Selvinex.Common;


	/// <summary>
	/// A slave found on a fieldbus, with the lengths of its cyclic data.
	/// </summary>
	public class CyclicPortSlave
	{
		public string Name { get; private set; }
		public uint Vendor { get; private set; }
		public int InputLength { get; private set; }
		public int OutputLength { get; private set; }

		public CyclicPortSlave(string name, uint vendor, int inputLength, int outputLength) {
			this.Name = name;
			this.Vendor = vendor;
			this.InputLength = inputLength;
			this.OutputLength = outputLength;
		}

		public override string ToString() {
			return this.Name;
		}
	}


	/// <summary>
	/// A fieldbus master with its slaves; the events of its cyclic and acyclic exchanges are
	/// the ones the log shows.
	/// </summary>
	public abstract class CyclicPort : CommunicationPort
	{
		public class SendEvent : TimeEvent
		{
			public CyclicPortSlave Slave { get; private set; }
			public byte[] Data { get; private set; }

			public SendEvent(CyclicPort port, CyclicPortSlave slave, byte[] data) : base(port) {
				this.Slave = slave;
				this.Data = data;
			}
		}

		public class ReceiveEvent : TimeEvent
		{
			public CyclicPortSlave Slave { get; private set; }
			public byte[] Data { get; private set; }

			public ReceiveEvent(CyclicPort port, CyclicPortSlave slave, byte[] data) : base(port) {
				this.Slave = slave;
				this.Data = data;
			}
		}

		public class WriteEvent : TimeEvent
		{
			public CyclicPortSlave Slave { get; private set; }
			public ushort Index { get; private set; }
			public byte[] Data { get; private set; }

			public WriteEvent(CyclicPort port, CyclicPortSlave slave, ushort index, byte[] data) : base(port) {
				this.Slave = slave;
				this.Index = index;
				this.Data = data;
			}
		}

		public class ReadEvent : TimeEvent
		{
			public CyclicPortSlave Slave { get; private set; }
			public ushort Index { get; private set; }
			public byte[] Data { get; private set; }

			public ReadEvent(CyclicPort port, CyclicPortSlave slave, ushort index, byte[] data) : base(port) {
				this.Slave = slave;
				this.Index = index;
				this.Data = data;
			}
		}

		/// <summary>
		/// The slaves found on the bus.
		/// </summary>
		public abstract CyclicPortSlave[] Slaves { get; }

		protected CyclicPort(CommunicationPortInterfaceType type, CommunicationPortInterfaceVendor vendor, int channel) : base(type, vendor, channel.ToString()) {
		}
	}


	public abstract class ProfinetPort : CyclicPort
	{
		protected ProfinetPort(CommunicationPortInterfaceVendor vendor, int channel) : base(CommunicationPortInterfaceType.PROFINET, vendor, channel) {
		}
	}


	public abstract class EthernetipPort : CyclicPort
	{
		protected EthernetipPort(CommunicationPortInterfaceVendor vendor, int channel) : base(CommunicationPortInterfaceType.EtherNetIP, vendor, channel) {
		}
	}


	public abstract class EthercatPort : CyclicPort
	{
		protected EthercatPort(CommunicationPortInterfaceVendor vendor, int channel) : base(CommunicationPortInterfaceType.EtherCAT, vendor, channel) {
		}
	}
}
