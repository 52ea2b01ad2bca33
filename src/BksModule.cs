using System;
using System.Collections.Generic;
using Selvinex.BKS;
using Common = Selvinex.Common;

namespace Melbevex
{
	/// <summary>
	/// A dynamically controlled BKS module
	/// </summary>
	public class BksModule : InteractionModule, Common.IListener
	{
		/// <summary>
		/// Socket to provide communication with the module
		/// </summary>
		public BksSocket Socket { get; private set; }

		/// <summary>
		/// The events received by the listener
		/// </summary>
		readonly List<Common.TimeEvent> events = new List<Common.TimeEvent>();

		/// <summary>
		/// Creates a BKS module object with specified identifier
		/// </summary>
		public BksModule( BksSocket socket, string identifier )
			: base( identifier )
		{
			( Socket = socket ).Subscribe( this );
		}

		/// <summary>
		/// Creates appropriate list item
		/// </summary>
		public override IInteractionModuleItem CreateItem() => new Controls.ModuleItem( this );

		/// <summary>
		/// Listens for event information
		/// </summary>
		public void OnEvent( Common.TimeEvent e )
		{
			// Only these event kinds are stored; any other event passed to the listener is dropped
			// without effect.
			if( e is BksSocket.ParameterReadEvent || e is BksSocket.ParameterWrittenEvent )
			{
				var code = e is BksSocket.ParameterReadEvent
					? ( ( BksSocket.ParameterReadEvent )e ).Parameter.Descriptor.Code
					: ( ( BksSocket.ParameterWrittenEvent )e ).Parameter.Descriptor.Code;

				lock( events )
				{
					// Keeps only the newest read or write event per parameter code, so a read
					// followed by a write of the same parameter leaves just the write and the list
					// grows at most one entry per code.
					events
						.RemoveAll( i =>
							i is BksSocket.ParameterReadEvent && ( ( BksSocket.ParameterReadEvent )i ).Parameter.Descriptor.Code == code ||
							i is BksSocket.ParameterWrittenEvent && ( ( BksSocket.ParameterWrittenEvent )i ).Parameter.Descriptor.Code == code
						);
					events.Add( e );
				}
			}
			else if( e is BksSocket.StatusReadEvent )
			{
				lock( events )
				{
					// Only the latest status event is held; older ones are replaced rather than
					// queued.
					events.RemoveAll( i => i is BksSocket.StatusReadEvent );
					events.Add( e );
				}
			}
			else if( e is BksSocket.ControlWrittenEvent )
			{
				lock( events )
				{
					events.RemoveAll( i => i is BksSocket.ControlWrittenEvent );
					events.Add( e );
				}
			}
			else if( e is BksSocket.UserWarningEvent u && u.Required < BksUserLevel.SERVICE )
			{
				lock( events )
				{
					events.RemoveAll( i => i is BksSocket.UserWarningEvent );
					events.Add( e );
				}
			}
			else if( e is BksSocket.AuthorityWarningEvent )
			{
				lock( events )
				{
					events.RemoveAll( i => i is BksSocket.AuthorityWarningEvent );
					events.Add( e );
				}
			}
		}

		/// <summary>
		/// Retrieves all event information and clears list
		/// </summary>
		public Common.TimeEvent[] TakeEvents()
		{
			// The same lock as in OnEvent, so an event arriving from the socket thread cannot be
			// lost between copying and clearing.
			lock( events )
			{
				if( events.Count > 0 )
				{
					var copy = events.ToArray();
					events.Clear();
					return copy;
				}

				// An empty list yields an empty array, never null, so callers can iterate without
				// checks.
				return new Common.TimeEvent[ 0 ];
			}
		}
	}
}
