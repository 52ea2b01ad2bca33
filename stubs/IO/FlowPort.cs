// Stands in for the maker's IO library (replacement written for this project): the base of byte-stream ports.
namespace Selvinex.IO
{
	using Selvinex.Common;


	/// <summary>
	/// A port that carries a stream of bytes; what is sent and received reaches the subscribed
	/// listeners as events.
	/// </summary>
	public abstract class FlowPort : CommunicationPort
	{
		public class SendEvent : TimeEvent
		{
			public byte[] Data { get; private set; }

			public SendEvent(FlowPort port, byte[] data) : base(port) {
				this.Data = data;
			}
		}

		public class ReceiveEvent : TimeEvent
		{
			public byte[] Data { get; private set; }

			public ReceiveEvent(FlowPort port, byte[] data) : base(port) {
				this.Data = data;
			}
		}

		protected FlowPort(CommunicationPortInterfaceType type, CommunicationPortInterfaceVendor vendor, string channel) : base(type, vendor, channel) {
		}

		public abstract void Send(byte[] data);

		/// <summary>
		/// Takes at most max bytes of what has arrived; false, with data null, when nothing is
		/// waiting.
		/// </summary>
		public abstract bool Receive(int max, out byte[] data);
	}
}
