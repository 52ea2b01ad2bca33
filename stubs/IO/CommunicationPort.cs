// Stands in for the maker's IO library (replacement written for this project): the base of every communication port.
namespace Selvinex.IO
{
	using System;
	using System.Globalization;
	using Selvinex.Common;


	/// <summary>
	/// A communication interface that can be opened, closed and flushed; each of these reaches the
	/// subscribed listeners as an event.
	/// </summary>
	public abstract class CommunicationPort
	{
		/// <summary>
		/// The channel of a port that stands for the whole interface rather than for one of its
		/// numbered channels.
		/// </summary>
		public const string INTERFACE_CHANNEL = "Interface";

		public class OpenEvent : TimeEvent
		{
			public OpenEvent(CommunicationPort port) : base(port) {
			}
		}

		public class CloseEvent : TimeEvent
		{
			public CloseEvent(CommunicationPort port) : base(port) {
			}
		}

		public class FlushEvent : TimeEvent
		{
			public FlushEvent(CommunicationPort port) : base(port) {
			}
		}

		/// <summary>
		/// Every event of the port, of this class and of those deriving from it.
		/// </summary>
		private event Action<TimeEvent> OnExchange = delegate {};

		public CommunicationPortInterfaceType Type { get; private set; }
		public CommunicationPortInterfaceVendor Vendor { get; private set; }
		public string Channel { get; private set; }
		public bool Active { get; private set; }

		protected CommunicationPort(CommunicationPortInterfaceType type, CommunicationPortInterfaceVendor vendor, string channel) {
			this.Type = type;
			this.Vendor = vendor;
			this.Channel = channel;
		}

		protected abstract void OpenPort();
		protected abstract void ClosePort();
		protected abstract void FlushPort();

		public void Open() {
			this.OpenPort();
			this.Active = true;
			this.Raise(new OpenEvent(this));
		}

		public void Close() {
			this.ClosePort();
			this.Active = false;
			this.Raise(new CloseEvent(this));
		}

		/// <summary>
		/// Drops whatever is waiting to be sent or received.
		/// </summary>
		public void Flush() {
			this.FlushPort();
			this.Raise(new FlushEvent(this));
		}

		/// <summary>
		/// Sends the event to the subscribed listeners.
		/// </summary>
		protected void Raise(TimeEvent e) {
			this.OnExchange(e);
		}

		public void Subscribe(IListener listener) {
			this.OnExchange += listener.OnEvent;
		}

		public void Unsubscribe(IListener listener) {
			this.OnExchange -= listener.OnEvent;
		}

		/// <summary>
		/// The error of a port whose device driver is not present.
		/// </summary>
		protected NotSupportedException DriverMissing() {
			return new NotSupportedException($"The {this.Vendor} {this.Type} driver is not available.");
		}

		public override string ToString() {
			return Strings.WordSequence(this.Type, this.Vendor, this.Channel);
		}

		/// <summary>
		/// Rebuilds a port written by ToString, as the port scan would make it: the generic Ethernet
		/// port, a Modbus RTU line or a driver's numbered channel. Text of any other form gives false and null.
		/// </summary>
		public static bool TryParse(string s, out CommunicationPort result) {
			result = null;
			string[] words = Strings.GetWords(s);
			if (words.Length != 3 || !Enum.IsDefined(typeof(CommunicationPortInterfaceType), words[0]) || !Enum.IsDefined(typeof(CommunicationPortInterfaceVendor), words[1])) {
				return false;
			}
			var type = (CommunicationPortInterfaceType)Enum.Parse(typeof(CommunicationPortInterfaceType), words[0]);
			var vendor = (CommunicationPortInterfaceVendor)Enum.Parse(typeof(CommunicationPortInterfaceVendor), words[1]);
			if (type == CommunicationPortInterfaceType.Ethernet && vendor == CommunicationPortInterfaceVendor.Generic && words[2] == INTERFACE_CHANNEL) {
				result = new GenericEthernet();
			}
			else if (type == CommunicationPortInterfaceType.Modbus && vendor == CommunicationPortInterfaceVendor.RTU) {
				string[] parts = words[2].Split(':');
				if (parts.Length == 2 && parts[0].StartsWith("COM", StringComparison.Ordinal) && byte.TryParse(parts[0].Substring(3), NumberStyles.None, CultureInfo.InvariantCulture, out byte com)
					&& int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int rate) && Enum.IsDefined(typeof(RtuModbusBaudRate), rate)) {
					result = new RtuModbus(com, (RtuModbusBaudRate)rate);
				}
			}
			else if (int.TryParse(words[2], NumberStyles.None, CultureInfo.InvariantCulture, out int channel)) {
				result = CreateDriverPort(type, vendor, channel);
			}
			return result != null;
		}

		private static CommunicationPort CreateDriverPort(CommunicationPortInterfaceType type, CommunicationPortInterfaceVendor vendor, int channel) {
			switch (type) {
				case CommunicationPortInterfaceType.CAN:
					switch (vendor) {
						case CommunicationPortInterfaceVendor.ESD: return new EsdCan(channel, CanPortBaudRate.KBaud1000);
						case CommunicationPortInterfaceVendor.Vector: return new VectorCan(channel, CanPortBaudRate.KBaud1000);
						case CommunicationPortInterfaceVendor.PEAK: return new PeakCan(channel, CanPortBaudRate.KBaud1000);
						case CommunicationPortInterfaceVendor.IXXAT: return new IxxatCan(channel, CanPortBaudRate.KBaud1000);
						case CommunicationPortInterfaceVendor.IXXATSimply: return new IxxatSimplyCan(channel, CanPortBaudRate.KBaud1000);
						case CommunicationPortInterfaceVendor.Softing: return new SoftingCan(channel, CanPortBaudRate.KBaud1000);
					}
					break;
				case CommunicationPortInterfaceType.PROFINET:
					return vendor == CommunicationPortInterfaceVendor.Hilscher ? new HilscherProfinet(channel) : null;
				case CommunicationPortInterfaceType.EtherNetIP:
					return vendor == CommunicationPortInterfaceVendor.Hilscher ? new HilscherEthernetip(channel) : null;
				case CommunicationPortInterfaceType.EtherCAT:
					return vendor == CommunicationPortInterfaceVendor.Hilscher ? new HilscherEthercat(channel) : null;
				case CommunicationPortInterfaceType.IOLink:
					return vendor == CommunicationPortInterfaceVendor.TMG ? new TmgIolink(channel) : null;
			}
			return null;
		}
	}
}
