using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex
{
	/// <summary>
	/// Requests a parameter of a socket
	/// </summary>
	public class BksTaskReadParameter : BksTask
	{
		/// <summary>
		/// Parameter requested by task
		/// </summary>
		private readonly AdiParameter parameter;

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "An error occurred while reading a parameter value!", "Beim Lesen eines Parameterwertes ist ein Fehler aufgetreten!" ) );

		/// <summary>
		/// Creates task to read a copy of specified parameter with socket instance of module item
		/// </summary>
		public BksTaskReadParameter( Controls.ModuleItem item, AdiParameter parameter )
			: base( item )
		{
			// Reading into a clone leaves the caller's parameter object untouched.
			this.parameter = parameter.Clone();
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket )
		{
			socket.ReadParameter( parameter );

			// Formats the value read by this task into the event message.
			Message( Localizer.GetString( ( "Parameter {0} = {1}", "Parameter {0} = {1}" ), Bks.GetParameterIdentifier( parameter.Descriptor.Code ), parameter.TextWithUnit ) );
		}
	}
}
