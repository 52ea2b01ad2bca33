using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex
{
	/// <summary>
	/// Writes a parameter to a socket
	/// </summary>
	public class BksTaskWriteParameter : BksTask
	{
		/// <summary>
		/// Parameter written by task
		/// </summary>
		private readonly AdiParameter parameter;

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "An error occurred while writing a parameter value!", "Beim Schreiben eines Parameterwertes ist ein Fehler aufgetreten!" ) );

		/// <summary>
		/// Creates task to write a copy of specified parameter with socket instance of module item
		/// </summary>
		public BksTaskWriteParameter( Controls.ModuleItem item, AdiParameter parameter )
			: base( item )
		{
			this.parameter = parameter.Clone();
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket )
		{
			// The pre-write value is taken from the snapshot before writing, so the message can
			// show the old and new value.
			var before = parameter.Clone(); before.CopyDataFromSnapshot();

			socket.WriteParameter( parameter );

			// Invalid data is shown in quotes to set it apart from a real value.
			Message( Localizer.GetString( ( "Parameter {0} changed from {1} to {2}", "Parameter {0} geändert von {1} auf {2}" ), Bks.GetParameterIdentifier( parameter.Descriptor.Code ), before.HasValidData ? before.GetText() : $"'{before.TextWithUnit}'", parameter.HasValidData ? parameter.TextWithUnit : $"'{parameter.TextWithUnit}'" ) );

			// The reboot warning appears only for parameters flagged REBOOT whose value differs
			// from the snapshot; writing the same value stays silent.
			if( parameter.Descriptor.Flags.HasFlag( AdiParameterFlags.REBOOT ) && !parameter.IsSnapshotAlike )
				Warning( Localizer.GetString( ( "Parameter {0} requires reboot after change!", "Parameter {0} erfordert Neustart nach Änderung!" ), Bks.GetParameterIdentifier( parameter.Descriptor.Code ) ), Localizer.GetString( ( "The changed parameter value first becomes effective after reboot of the module", "Der geänderte Parameterwert wird erst nach Neustart des Moduls wirksam" ) ) );
		}
	}
}
