using Selvinex.BKS;
using Selvinex.IO;

namespace Melbevex
{
	/// <summary>
	/// A BKS module that communicates via Ethernet
	/// </summary>
	public class BksModuleWeb : BksModule
	{
		/// <summary>
		/// Extended identifier containing IP address and host name
		/// </summary>
		public string ExtendedIdentifier
		{
			get
			{
				if( !string.IsNullOrWhiteSpace( ( Socket as WebSocket ).Info.DeviceConfiguration.HostName ) )
					return string.Format( "{0} | {1}", ( Socket as WebSocket ).Info.DeviceConfiguration.IpAddress.ToString(), ( Socket as WebSocket ).Info.DeviceConfiguration.HostName.Trim() );

				return ( Socket as WebSocket ).Info.DeviceConfiguration.IpAddress.ToString();
			}
		}

		/// <summary>
		/// Creates a BKS module that uses discoverd device information and channel of generic Ethernet port
		/// </summary>
		public BksModuleWeb( GenericEthernet port, HmsHicpModuleInfo info )
			: base( new WebSocket( port, info ), string.IsNullOrWhiteSpace( info.DeviceConfiguration.HostName ) ? info.DeviceConfiguration.IpAddress.ToString() : info.DeviceConfiguration.HostName.Trim() )
		{

		}
	}
}
