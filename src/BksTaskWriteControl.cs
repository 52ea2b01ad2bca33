using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melbevex
{
	/// <summary>
	/// Writes a partial or full control command to the module
	/// </summary>
	public class BksTaskWriteControl : BksTask
	{
		/// <summary>
		/// Whether target device is on firmware 4.x or below
		/// </summary>
		private readonly bool legacy;

		/// <summary>
		/// Position to drive to (optional)
		/// </summary>
		private readonly int? position;

		/// <summary>
		/// Velocity to drive with (optional)
		/// </summary>
		private readonly int? velocity;

		/// <summary>
		/// Force to use for braking or gripping (optional)
		/// </summary>
		private readonly int? force;

		/// <summary>
		/// The sequence of control flags to write
		/// </summary>
		private readonly BksControlFlags[] sequence;

		/// <summary>
		/// Message to show if task is finished properly
		/// </summary>
		protected override string FinishMessage => Localizer.GetString( ( "Control = {0}", "Steuerung = {0}" ), ControlString );

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "Control '{0}' is failed!", "Steuerung '{0}' ist fehlgeschlagen!" ), ControlString );

		/// <summary>
		/// Control string reflecting written controls e.g. for event list output
		/// </summary>
		private string ControlString
		{
			get
			{
				// Only the last flag of the sequence is named in the message, e.g. "GRIP, 1000 µm,
				// 50%".
				var parts = new List<string>() { sequence.Last().ToString() };

				if( position.HasValue )
					parts.Add( Strings.WordSequence( position, Localizer.GetString( Localizer.TEXT_UNIT_MICRO_METRE ) ) );
				if( velocity.HasValue )
					parts.Add( Strings.WordSequence( velocity, Localizer.GetString( Localizer.TEXT_UNIT_MICRO_METRE_PER_SECOND ) ) );
				if( force.HasValue )
					parts.Add( legacy ? Strings.WordSequence( force, Localizer.GetString( Localizer.TEXT_UNIT_MILLI_NEWTON ) ) : ( force.ToString() + Localizer.GetString( Localizer.TEXT_UNIT_PERCENT ) ) );

				return string.Join( ", ", parts );
			}
		}

		/// <summary>
		/// Creates task to write a full or partial control package with socket instance of module item
		/// </summary>
		public BksTaskWriteControl( Controls.ModuleItem item, int? position, int? velocity, int? force, params BksControlFlags[] sequence )
			: base( item )
		{
			// Firmware major version 4 or below switches the force display to millinewtons; newer
			// versions show a percentage.
			legacy = item.Summary.Version.Major <= 4;

			this.position = position;
			this.velocity = velocity;
			this.force = force;

			// An empty sequence is rejected here, because ControlString calls Last() and would
			// fail later.
			if( ( this.sequence = sequence ).Length == 0 )
				throw new ArgumentException();
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket )
		{
			// Every control write repeats the same position, velocity and force; the flags are
			// written in the given order.
			foreach( var item in sequence )
				socket.WriteControl( item, position, velocity, force );
		}
	}
}
