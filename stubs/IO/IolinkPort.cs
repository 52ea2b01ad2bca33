// Stands in for the maker's IO library (replacement written for this project): the base of IO-Link master ports.
namespace Selvinex.IO
{
	using System;
	using Selvinex.Common;


	/// <summary>
	/// An IO-Link master port with one device: cyclic process data, indexed parameters (index and
	/// subindex) and the events the device reports; each reaches the subscribed listeners.
	/// </summary>
	public abstract class IolinkPort : CommunicationPort
	{
		public enum EventSource
		{
			Device,
			Master
		}

		public enum EventType
		{
			Notification,
			Warning,
			Error
		}

		public enum EventMode
		{
			SingleShot,
			Disappears,
			Appears
		}

		/// <summary>
		/// An event reported by the device or the master.
		/// </summary>
		public class EventInfo
		{
			public ushort Code { get; private set; }
			public EventSource Source { get; private set; }
			public EventType Type { get; private set; }
			public EventMode Mode { get; private set; }

			public EventInfo(ushort code, EventSource source, EventType type, EventMode mode) {
				this.Code = code;
				this.Source = source;
				this.Type = type;
				this.Mode = mode;
			}
		}

		public class SendEvent : TimeEvent
		{
			public byte[] Data { get; private set; }

			public SendEvent(IolinkPort port, byte[] data) : base(port) {
				this.Data = data;
			}
		}

		public class ReceiveEvent : TimeEvent
		{
			public byte[] Data { get; private set; }

			public ReceiveEvent(IolinkPort port, byte[] data) : base(port) {
				this.Data = data;
			}
		}

		public class WriteEvent : TimeEvent
		{
			public ushort Index { get; private set; }
			public byte Subindex { get; private set; }
			public byte[] Data { get; private set; }

			public WriteEvent(IolinkPort port, ushort index, byte subindex, byte[] data) : base(port) {
				this.Index = index;
				this.Subindex = subindex;
				this.Data = data;
			}
		}

		public class ReadEvent : TimeEvent
		{
			public ushort Index { get; private set; }
			public byte Subindex { get; private set; }
			public byte[] Data { get; private set; }

			public ReadEvent(IolinkPort port, ushort index, byte subindex, byte[] data) : base(port) {
				this.Index = index;
				this.Subindex = subindex;
				this.Data = data;
			}
		}

		public class NotifyEvent : TimeEvent
		{
			public EventInfo Info { get; private set; }

			public NotifyEvent(IolinkPort port, EventInfo info) : base(port) {
				this.Info = info;
			}
		}

		public event Action<SendEvent> OnSend = delegate {};
		public event Action<ReceiveEvent> OnReceive = delegate {};
		public event Action<WriteEvent> OnWrite = delegate {};
		public event Action<ReadEvent> OnRead = delegate {};
		public event Action<NotifyEvent> OnNotify = delegate {};

		protected IolinkPort(CommunicationPortInterfaceVendor vendor, int channel) : base(CommunicationPortInterfaceType.IOLink, vendor, channel.ToString()) {
		}

		protected abstract void SendPort(byte[] data);
		protected abstract byte[] ReceivePort();
		protected abstract void WritePort(ushort index, byte subindex, byte[] data);
		protected abstract byte[] ReadPort(ushort index, byte subindex);

		/// <summary>
		/// Sets the cyclic output data of the device.
		/// </summary>
		public void Send(byte[] data) {
			this.SendPort(data);
			this.OnSend(new SendEvent(this, data));
		}

		/// <summary>
		/// Gets the cyclic input data of the device.
		/// </summary>
		public byte[] Receive() {
			byte[] data = this.ReceivePort();
			this.OnReceive(new ReceiveEvent(this, data));
			return data;
		}

		public void Write(ushort index, byte subindex, byte[] data) {
			this.WritePort(index, subindex, data);
			this.OnWrite(new WriteEvent(this, index, subindex, data));
		}

		public byte[] Read(ushort index, byte subindex) {
			byte[] data = this.ReadPort(index, subindex);
			this.OnRead(new ReadEvent(this, index, subindex, data));
			return data;
		}

		/// <summary>
		/// Passes an event that the driver got from the device or the master to the listeners.
		/// </summary>
		protected void Notify(EventInfo info) {
			this.OnNotify(new NotifyEvent(this, info));
		}

		public override void Subscribe(IListener listener) {
			base.Subscribe(listener);
			this.OnSend += listener.OnEvent;
			this.OnReceive += listener.OnEvent;
			this.OnWrite += listener.OnEvent;
			this.OnRead += listener.OnEvent;
			this.OnNotify += listener.OnEvent;
		}

		public override void Unsubscribe(IListener listener) {
			base.Unsubscribe(listener);
			this.OnSend -= listener.OnEvent;
			this.OnReceive -= listener.OnEvent;
			this.OnWrite -= listener.OnEvent;
			this.OnRead -= listener.OnEvent;
			this.OnNotify -= listener.OnEvent;
		}
	}
}
