// Stands in for the maker's IO library (replacement written for this project): discovery and IP configuration of Ethernet
// modules over the HMS IP configuration protocol. A device protocol is not rebuilt: nothing is sent on the network, the
// search finds no module, and a new configuration cannot be delivered. A wink is taken for a module found by address,
// but there is no LED to blink.
namespace Selvinex.IO
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.NetworkInformation;


	/// <summary>
	/// The network settings of an Ethernet module; two are equal when every setting is.
	/// </summary>
	public class HmsHicpDeviceConfiguration
	{
		public bool DhcpEnabled { get; set; }
		public IPAddress IpAddress { get; set; }
		public IPAddress SubnetMask { get; set; }
		public IPAddress DefaultGateway { get; set; }
		public IPAddress PrimaryDns { get; set; }
		public IPAddress SecondaryDns { get; set; }
		public string HostName { get; set; }

		public override bool Equals(object obj) {
			return obj is HmsHicpDeviceConfiguration other
				&& this.DhcpEnabled == other.DhcpEnabled
				&& Equals(this.IpAddress, other.IpAddress)
				&& Equals(this.SubnetMask, other.SubnetMask)
				&& Equals(this.DefaultGateway, other.DefaultGateway)
				&& Equals(this.PrimaryDns, other.PrimaryDns)
				&& Equals(this.SecondaryDns, other.SecondaryDns)
				&& this.HostName == other.HostName;
		}

		public override int GetHashCode() {
			return HashCode.Combine(this.DhcpEnabled, this.IpAddress, this.SubnetMask, this.DefaultGateway, this.PrimaryDns, this.SecondaryDns, this.HostName);
		}
	}


	/// <summary>
	/// What an Ethernet module tells about itself.
	/// </summary>
	public class HmsHicpModuleInfo
	{
		public string ModuleName { get; private set; }
		public PhysicalAddress MacAddress { get; private set; }
		public bool IsSupported { get; private set; }
		public HmsHicpDeviceConfiguration DeviceConfiguration { get; private set; }

		public HmsHicpModuleInfo(string moduleName, PhysicalAddress macAddress, bool isSupported, HmsHicpDeviceConfiguration deviceConfiguration) {
			this.ModuleName = moduleName;
			this.MacAddress = macAddress;
			this.IsSupported = isSupported;
			this.DeviceConfiguration = deviceConfiguration;
		}
	}


	public static class HmsHicp
	{
		private static readonly HashSet<PhysicalAddress> answered = new HashSet<PhysicalAddress>();

		/// <summary>
		/// Hands out the info of a module found by address (WebSocket.RetrieveModuleInfo); that module takes a wink.
		/// </summary>
		internal static HmsHicpModuleInfo Answer(HmsHicpModuleInfo info) {
			lock (answered)
				answered.Add(info.MacAddress);
			return info;
		}

		/// <summary>
		/// The modules that answer the search; none here.
		/// </summary>
		public static HmsHicpModuleInfo[] FindModules() {
			return new HmsHicpModuleInfo[0];
		}

		/// <summary>
		/// False, with info null, when no module answers at the address; none does here.
		/// </summary>
		public static bool TryGetInfo(IPAddress address, out HmsHicpModuleInfo info) {
			info = null;
			return false;
		}

		/// <summary>
		/// Takes the wink for a module whose info was handed out here; any other module is not reached.
		/// </summary>
		public static void SendWink(HmsHicpModuleInfo info) {
			lock (answered)
				if (!answered.Contains(info.MacAddress))
					throw new NotSupportedException("The IP configuration protocol is not available.");
		}

		public static void SetConfiguration(PhysicalAddress macAddress, HmsHicpDeviceConfiguration configuration, out HmsHicpModuleInfo info) {
			throw new NotSupportedException("The IP configuration protocol is not available.");
		}
	}
}
