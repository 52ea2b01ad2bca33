using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Reflection;

namespace Melbevex
{
	/// <summary>
	/// Fetches metadata of a socket
	/// </summary>
	public class BksTaskInitialization : BksTask
	{
		/// <summary>
		/// Whether the socket is a virtual one
		/// </summary>
		private readonly bool demo;

		/// <summary>
		/// Message to show if task is started properly
		/// </summary>
		protected override string StartMessage => this.demo ? string.Empty : Localizer.GetString( ( "Initialization is started...", "Initialisierung ist gestartet..." ) );

		/// <summary>
		/// Message to show if task is finished properly
		/// </summary>
		protected override string FinishMessage => this.demo ? string.Empty : Localizer.GetString( ( "Initialization is finished", "Initialisierung ist beendet" ) );

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "Initialization is failed!", "Initialisierung ist fehlgeschlagen!" ) );

		/// <summary>
		/// Retrieved parameters of socket
		/// </summary>
		public AdiParameter[] Parameters { get; private set; }

		/// <summary>
		/// Creates initialization task with socket instance of module item
		/// </summary>
		public BksTaskInitialization( Controls.ModuleItem item )
			: base( item )
		{
			this.demo = ( item.Module as BksModule ).Socket is VirtualSocket;
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket )
		{
			// Connection and metadata must be in place before parameters can be created from that
			// metadata.
			socket.EnsureConnection( 0.0 );
			socket.ReadMetadata();

			Parameters = socket.CreateParameters();

			// IO-Link sockets drop these two parameter codes from the list, so later lookups for
			// them find nothing.
			if( socket is IolinkSocket )
			{
				Parameters = Array.FindAll( Parameters, i =>
					 i.Descriptor.Code != BksParameterCode.build_info &&
					 i.Descriptor.Code != BksParameterCode.internal_params
				);
			}

			// Every parameter without flags means the metadata carried no flag information; this
			// only warns and the task still finishes. An empty list also triggers the warning.
			if( Array.TrueForAll( Parameters, i => i.Descriptor.Flags == AdiParameterFlags.NONE ) )
				Warning( Localizer.GetString( ( "The loaded parameter metadata are incomplete!", "Die geladenen Parameter-Metadaten sind unvollständig!" ) ) );

			// Reads a fixed set of identifying parameters; codes absent from the list are skipped.
			foreach( var code in new[] {
				BksParameterCode.actual_user, BksParameterCode.ctrl_authority,
				BksParameterCode.module_type, BksParameterCode.sw_version_txt,
				BksParameterCode.fieldbus_type,
				BksParameterCode.plc_sync_output,
			} )
			{
				var target = Array.Find( Parameters, i => i.Descriptor.Code == code );

				if( target != null )
				{
					// A failing read is reported per parameter and does not abort the rest or fail
					// the initialization.
					try
					{
						socket.ReadParameter( target );
					}
					catch( Exception ex ) { Error( ex, Localizer.GetString( ( "Request of a parameter is failed!", "Abfrage eines Parameters ist fehlgeschlagen!" ) ) ); }
				}
			}
		}
	}
}
