// Stands in for the maker's IO library (replacement written for this project): the base of CAN ports, the CAN frame and bit rates.
namespace Selvinex.IO
{
	using System;
	using Selvinex.Common;


	public enum CanPortBaudRate
	{
		KBaud1000 = 1000
	}


	/// <summary>
	/// A CAN frame: an identifier and up to eight data bytes.
	/// </summary>
	public class CanFrame
	{
		public uint Identifier { get; private set; }
		public byte[] Data { get; private set; }

		/// <summary>
		/// The data read as a little-endian number, missing bytes taken as zero.
		/// </summary>
		public ulong Value {
			get {
				byte[] bytes = new byte[sizeof(ulong)];
				Array.Copy(this.Data, bytes, Math.Min(this.Data.Length, bytes.Length));
				return BitConverter.ToUInt64(bytes, 0);
			}
		}

		public CanFrame(uint identifier, byte[] data) {
			this.Identifier = identifier;
			this.Data = data;
		}

		/// <summary>
		/// A frame of length bytes, all zero.
		/// </summary>
		public CanFrame(uint identifier, int length) : this(identifier, new byte[length]) {
		}

		/// <summary>
		/// A frame of length bytes whose first count bytes are value, little-endian.
		/// </summary>
		public CanFrame(uint identifier, int length, int count, ulong value) : this(identifier, length) {
			Array.Copy(BitConverter.GetBytes(value), this.Data, Math.Min(Math.Min(count, length), sizeof(ulong)));
		}
	}


	/// <summary>
	/// A port on a CAN bus; sent and received frames and the accepted identifier ranges reach the
	/// subscribed listeners as events.
	/// </summary>
	public abstract class CanPort : CommunicationPort
	{
		public class SendEvent : TimeEvent
		{
			public CanFrame Frame { get; private set; }

			public SendEvent(CanPort port, CanFrame frame) : base(port) {
				this.Frame = frame;
			}
		}

		public class ReceiveEvent : TimeEvent
		{
			public CanFrame Frame { get; private set; }

			public ReceiveEvent(CanPort port, CanFrame frame) : base(port) {
				this.Frame = frame;
			}
		}

		public class AcceptEvent : TimeEvent
		{
			public uint First { get; private set; }
			public uint Last { get; private set; }

			public AcceptEvent(CanPort port, uint first, uint last) : base(port) {
				this.First = first;
				this.Last = last;
			}
		}

		/// <summary>
		/// Each frame received, for those that listen to this port alone.
		/// </summary>
		public event Action<ReceiveEvent> OnReceive = delegate {};

		public CanPortBaudRate Rate { get; private set; }

		protected CanPort(CommunicationPortInterfaceVendor vendor, int channel, CanPortBaudRate rate) : base(CommunicationPortInterfaceType.CAN, vendor, channel.ToString()) {
			this.Rate = rate;
		}

		protected abstract void SendPort(CanFrame frame);
		protected abstract bool ReceivePort(out CanFrame frame);
		protected abstract void AcceptPort(uint first, uint last);

		public void Send(CanFrame frame) {
			this.SendPort(frame);
			this.Raise(new SendEvent(this, frame));
		}

		/// <summary>
		/// Does not wait: false, with frame null, when no frame has arrived.
		/// </summary>
		public bool Receive(out CanFrame frame) {
			if (!this.ReceivePort(out frame)) {
				return false;
			}
			var e = new ReceiveEvent(this, frame);
			this.OnReceive(e);
			this.Raise(e);
			return true;
		}

		/// <summary>
		/// Lets frames with identifiers from first to last, both included, be received; the port
		/// must be open.
		/// </summary>
		public void Accept(uint first, uint last) {
			this.AcceptPort(first, last);
			this.Raise(new AcceptEvent(this, first, last));
		}
	}
}
