// Stands in for the maker's IO library (replacement written for this project): the base of fieldbus master ports and their slaves.
namespace Selvinex.IO
{
	using System;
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
	/// A fieldbus master that exchanges cyclic data with its slaves and reads or writes their
	/// indexed values acyclically; each exchange reaches the subscribed listeners as an event.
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

		public event Action<SendEvent> OnSend = delegate {};
		public event Action<ReceiveEvent> OnReceive = delegate {};
		public event Action<WriteEvent> OnWrite = delegate {};
		public event Action<ReadEvent> OnRead = delegate {};

		/// <summary>
		/// The slaves found on the bus.
		/// </summary>
		public abstract CyclicPortSlave[] Slaves { get; }

		protected CyclicPort(CommunicationPortInterfaceType type, CommunicationPortInterfaceVendor vendor, int channel) : base(type, vendor, channel.ToString()) {
		}

		protected abstract void SendPort(CyclicPortSlave slave, byte[] data);
		protected abstract byte[] ReceivePort(CyclicPortSlave slave);
		protected abstract void WritePort(CyclicPortSlave slave, ushort index, byte[] data);
		protected abstract byte[] ReadPort(CyclicPortSlave slave, ushort index);

		/// <summary>
		/// Sets the cyclic output data of the slave.
		/// </summary>
		public void Send(CyclicPortSlave slave, byte[] data) {
			this.SendPort(slave, data);
			this.OnSend(new SendEvent(this, slave, data));
		}

		/// <summary>
		/// Gets the cyclic input data of the slave.
		/// </summary>
		public byte[] Receive(CyclicPortSlave slave) {
			byte[] data = this.ReceivePort(slave);
			this.OnReceive(new ReceiveEvent(this, slave, data));
			return data;
		}

		public void Write(CyclicPortSlave slave, ushort index, byte[] data) {
			this.WritePort(slave, index, data);
			this.OnWrite(new WriteEvent(this, slave, index, data));
		}

		public byte[] Read(CyclicPortSlave slave, ushort index) {
			byte[] data = this.ReadPort(slave, index);
			this.OnRead(new ReadEvent(this, slave, index, data));
			return data;
		}

		public override void Subscribe(IListener listener) {
			base.Subscribe(listener);
			this.OnSend += listener.OnEvent;
			this.OnReceive += listener.OnEvent;
			this.OnWrite += listener.OnEvent;
			this.OnRead += listener.OnEvent;
		}

		public override void Unsubscribe(IListener listener) {
			base.Unsubscribe(listener);
			this.OnSend -= listener.OnEvent;
			this.OnReceive -= listener.OnEvent;
			this.OnWrite -= listener.OnEvent;
			this.OnRead -= listener.OnEvent;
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
