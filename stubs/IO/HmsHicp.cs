// Stands in for the maker's IO library (replacement written for this project): discovery and IP configuration of Ethernet
// modules over the HMS IP configuration protocol. A device protocol is not rebuilt: nothing is sent on the network. The
// simulated Ethernet segment is the set of modules whose info was handed out here (one per MAC address, the newest
// answer counts): the search finds them, an address is taken when one of them holds it, a new configuration is stored
// for them, and they take the wink, though there is no LED to blink.
namespace Selvinex.IO
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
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
		private static readonly Dictionary<PhysicalAddress, HmsHicpModuleInfo> segment = new Dictionary<PhysicalAddress, HmsHicpModuleInfo>();

		/// <summary>
		/// Hands out the info of a module and puts it on the segment, in place of an older info with the same MAC address.
		/// </summary>
		internal static HmsHicpModuleInfo Answer(HmsHicpModuleInfo info) {
			lock (segment)
				segment[info.MacAddress] = info;
			return info;
		}

		/// <summary>
		/// The modules that answer the search: those of the segment.
		/// </summary>
		public static HmsHicpModuleInfo[] FindModules() {
			lock (segment)
				return segment.Values.ToArray();
		}

		/// <summary>
		/// False, with info null, when no module of the segment answers at the address.
		/// </summary>
		public static bool TryGetInfo(IPAddress address, out HmsHicpModuleInfo info) {
			lock (segment)
				info = segment.Values.FirstOrDefault(module => address.Equals(module.DeviceConfiguration.IpAddress));
			return info != null;
		}

		/// <summary>
		/// Takes the wink for a module of the segment; any other module is not reached.
		/// </summary>
		public static void SendWink(HmsHicpModuleInfo info) {
			lock (segment)
				if (!segment.ContainsKey(info.MacAddress))
					throw new NotSupportedException("The IP configuration protocol is not available.");
		}

		/// <summary>
		/// Stores the configuration for the module of the segment with the MAC address and hands back its new info; any
		/// other module is not reached.
		/// </summary>
		public static void SetConfiguration(PhysicalAddress macAddress, HmsHicpDeviceConfiguration configuration, out HmsHicpModuleInfo info) {
			lock (segment) {
				if (!segment.TryGetValue(macAddress, out var module))
					throw new NotSupportedException("The IP configuration protocol is not available.");
				info = Answer(new HmsHicpModuleInfo(module.ModuleName, macAddress, module.IsSupported, configuration));
			}
		}
	}
}
