using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.IO;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Melbevex
{
	/// <summary>
	/// A BKS module that communicates with an interface box via CAN bus and stores received signals described by DBC
	/// </summary>
	/// <remarks>
	/// The signals of the CAN bus are persistently listened and stored until they are taken for access.
	/// The last frame received for each signal is held.
	/// </remarks>
	public class BksModuleService : BksModule
	{
		/// <summary>
		/// The signals of the CAN bus that are listened
		/// </summary>
		public DbcSignal[] Inputs { get; private set; }

		/// <summary>
		/// The signals of the CAN bus that are generated
		/// </summary>
		public DbcSignal[] Outputs { get; private set; }

		/// <summary>
		/// The signals received by the listener
		/// </summary>
		readonly CanFrame[] signals;

		/// <summary>
		/// Creates a BKS module that uses interface box specified by port and receives or sends specified signals of the CAN bus
		/// </summary>
		public BksModuleService( CanPort port, DbcSignal[] inputs, DbcSignal[] outputs )
			: base( new ServiceSocket( port ), "BKS" )
		{
			// One slot per input signal, in the same order as Inputs; a null slot means nothing
			// was received since the last take.
			signals = new CanFrame[ ( Inputs = inputs ).Length ];
			Outputs = outputs;

			( Socket.Port as CanPort ).OnReceive += OnFrameReceived;
		}

		/// <summary>
		/// Listens for frames to store them
		/// </summary>
		private void OnFrameReceived( CanPort.ReceiveEvent e )
		{
			// A frame matches only if both identifier and data length equal the signal definition;
			// frames with another length are ignored. With duplicate definitions only the first
			// match is filled.
			var target = Array.FindIndex( Inputs, i => i.Identifier == e.Frame.Identifier && i.Dlc == e.Frame.Data.Length );

			if( target >= 0 )
			{
				lock( signals )
				{
					// Overwrites any untaken frame, so only the last frame per signal survives.
					signals[ target ] = e.Frame;
				}
			}
		}

		/// <summary>
		/// Releases resources
		/// </summary>
		public override void InvokeShutdown()
		{
			// Unsubscribing keeps the port from calling into this module after shutdown.
			base.InvokeShutdown();

			( Socket.Port as CanPort ).OnReceive -= OnFrameReceived;
		}

		/// <summary>
		/// Retrieves all signals and clears array
		/// </summary>
		public IEnumerable<CanFrame> TakeSignals()
		{
			// The lock is held across yield, so the consumer must enumerate fully or dispose the
			// enumerator; otherwise the receive handler blocks. Each slot is cleared after it is
			// handed out.
			lock( signals )
			{
				for( int i = 0; i < signals.Length; i++ )
				{
					if( signals[ i ] != null )
					{
						yield return signals[ i ];
						signals[ i ] = null;
					}
				}
			}
		}
	}
}
