// Stands in for the maker's IO library (replacement written for this project): the base of IO-Link master ports.
namespace Selvinex.IO
{
	using Selvinex.Common;


	/// <summary>
	/// An IO-Link master port with one device whose indexed parameters (index and subindex) are
	/// read; the events of its other exchanges are the ones the log shows.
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

		protected IolinkPort(CommunicationPortInterfaceVendor vendor, int channel) : base(CommunicationPortInterfaceType.IOLink, vendor, channel.ToString()) {
		}

		protected abstract byte[] ReadPort(ushort index, byte subindex);

		public byte[] Read(ushort index, byte subindex) {
			byte[] data = this.ReadPort(index, subindex);
			this.Raise(new ReadEvent(this, index, subindex, data));
			return data;
		}
	}
}
