using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.IO;
using System.Threading;

namespace Melbevex
{
	/// <summary>
	/// Accepts network configuration with validation
	/// </summary>
	public class BksTaskSetNetwork : BksTask
	{
		/// <summary>
		/// New device configuration to write to module
		/// </summary>
		private HmsHicpDeviceConfiguration configuration;

		/// <summary>
		/// Message to show if task is finished properly
		/// </summary>
		protected override string FinishMessage => Localizer.GetString( ( "Network settings are accepted", "Netzwerkeinstellungen sind übernommen" ) );

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "Failed to accept network settings!", "Netzwerkeinstellungen zu übernehmen ist fehlgeschlagen!" ) );

		/// <summary>
		/// Creates task to accept a new network configuration with socket instance of module item
		/// </summary>
		public BksTaskSetNetwork( Controls.ModuleItem item, HmsHicpDeviceConfiguration configuration )
			: base( item )
		{
			this.configuration = configuration;
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket )
		{
			Progress( 0, null );
			Message( Localizer.GetString( ( "Checking network settings...", "Netzwerkeinstellungen werden geprüft..." ) ) );

			// The duplicate IP check runs only when the address changes; keeping the module's own
			// address needs no check.
			if( !configuration.IpAddress.Equals( ( socket as WebSocket ).Info.DeviceConfiguration.IpAddress ) && HmsHicp.TryGetInfo( configuration.IpAddress, out _ ) )
				throw new ErrorInfo( Localizer.GetString( ( "The desired IP address {0} is already used by another module!", "Die gewünschte IP-Adresse {0} ist durch ein anderes Modul bereits belegt!" ), configuration.IpAddress ) );

			// The pause splits the check from the write so the progress step can be seen.
			Thread.Sleep( 1000 );

			Progress( 50, null );
			Message( Localizer.GetString( ( "Accepting network settings...", "Netzwerkeinstellungen werden übernommen..." ) ) );

			// The returned info is compared with the cached configuration; the cached Info is not
			// updated here.
			HmsHicp.SetConfiguration( ( socket as WebSocket ).Info.MacAddress, configuration, out HmsHicpModuleInfo info );

			// Last configuration change was ignored by the module if device configuration is unchanged

			if( info.DeviceConfiguration.Equals( ( socket as WebSocket ).Info.DeviceConfiguration ) )
				throw new ErrorInfo( Localizer.GetString( ( "The network identification could not be changed!", "Die Netzwerkkennung konnte nicht geändert werden!" ) ) );
		}
	}
}
