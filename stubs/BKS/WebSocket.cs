// Stands in for the maker's BKS library (replacement written for this project): the socket of a module on Ethernet. Like
// every BksSocket it works on ONE simulated module that it holds, not on the device at the IP address.
namespace Selvinex.BKS
{
	using System;
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;
	using Selvinex.Flash;
	using Selvinex.IO;


	/// <summary>
	/// A socket on the Ethernet for the module that Info describes; it holds the ETHERNET control authority when the
	/// module grants it.
	/// </summary>
	public class WebSocket : BksSocket
	{
		private const int UPLOAD_BLOCK = 4096;

		public HmsHicpModuleInfo Info { get; private set; }

		public WebSocket(GenericEthernet port, HmsHicpModuleInfo info)
			: base(port, BksControlAuthority.ETHERNET, new SimulatedModule(true, null)) {
			this.Info = info;
		}

		/// <summary>
		/// What the module at the address tells about itself: a simulated module of its own, fixed at that address, with
		/// a locally administered MAC address made of the address's last four bytes and no gateway or DNS server (0.0.0.0);
		/// the info joins the simulated segment of HmsHicp. The simulated module answers at once, so there is nothing to
		/// wait for up to timeout (ms).
		/// </summary>
		public static HmsHicpModuleInfo RetrieveModuleInfo(IPAddress address, int timeout) {
			var module = new SimulatedModule(true, null);
			var mac = new PhysicalAddress(new byte[] { 0x02, 0x00 }.Concat(address.GetAddressBytes().Skip(address.GetAddressBytes().Length - 4)).ToArray());
			var configuration = new HmsHicpDeviceConfiguration {
				DhcpEnabled = false,
				IpAddress = address,
				SubnetMask = IPAddress.Parse("255.255.255.0"),
				DefaultGateway = IPAddress.Any,
				PrimaryDns = IPAddress.Any,
				SecondaryDns = IPAddress.Any,
				HostName = string.Empty,
			};
			return HmsHicp.Answer(new HmsHicpModuleInfo(Bks.GetProductName(module.Type, module.Fieldbus), mac, Enum.IsDefined(typeof(BksGripperType), module.Type), configuration));
		}

		/// <summary>
		/// Hands a firmware image to the module, telling the port's listeners the progress in percent; start_fw_flash 2
		/// then makes the module flash it.
		/// </summary>
		public void UploadFile(string name, byte[] data) {
			this.Exchange();
			var port = this.Port as GenericEthernet;
			for (int sent = 0; sent < data.Length; sent = Math.Min(sent + UPLOAD_BLOCK, data.Length))
				port.RaiseTransfer(new FtpUploadProgressEvent(port, sent * 100 / data.Length));
			this.Module.Upload(name, data);
			port.RaiseTransfer(new FtpUploadProgressEvent(port, 100));
		}
	}
}
