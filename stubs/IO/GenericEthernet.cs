// Stands in for the maker's IO library (replacement written for this project): the machine's Ethernet interface.
namespace Selvinex.IO
{
	using System.Linq;
	using System.Net.NetworkInformation;
	using Selvinex.Common;


	/// <summary>
	/// The machine's Ethernet as a whole (channel INTERFACE_CHANNEL). Nothing is held open: each
	/// exchange with a module makes its own connection.
	/// </summary>
	public class GenericEthernet : CommunicationPort
	{
		public class HttpRequestEvent : TimeEvent
		{
			public string Host { get; private set; }
			public string Text { get; private set; }

			public HttpRequestEvent(GenericEthernet port, string host, string text) : base(port) {
				this.Host = host;
				this.Text = text;
			}
		}

		public class HttpResponseEvent : TimeEvent
		{
			public string Host { get; private set; }
			public string Text { get; private set; }

			public HttpResponseEvent(GenericEthernet port, string host, string text) : base(port) {
				this.Host = host;
				this.Text = text;
			}
		}

		public GenericEthernet() : base(CommunicationPortInterfaceType.Ethernet, CommunicationPortInterfaceVendor.Generic, INTERFACE_CHANNEL) {
		}

		protected override void OpenPort() {
		}

		protected override void ClosePort() {
		}

		protected override void FlushPort() {
		}

		/// <summary>
		/// Tells the listeners how a transfer to a module goes on, e.g. the progress of a file upload.
		/// </summary>
		public void RaiseTransfer(TimeEvent e) {
			this.Raise(e);
		}

		/// <summary>
		/// True when the machine has a network interface other than loopback that is up.
		/// </summary>
		public static bool IsAvailable() {
			return NetworkInterface.GetAllNetworkInterfaces().Any(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback);
		}
	}
}
