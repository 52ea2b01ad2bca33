using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex
{
	/// <summary>
	/// Sends a specified command to a socket and optionally waits for confirmation
	/// </summary>
	public class BksTaskSendCommand : BksTask
	{
		/// <summary>
		/// The command sent by this task
		/// </summary>
		private readonly BksCommandCode code;
		/// <summary>
		/// Timeout to wait for confirmation of the command, zero not to wait
		/// </summary>
		private readonly double timeout;

		/// <summary>
		/// Message to show if task is finished properly
		/// </summary>
		protected override string FinishMessage => IsConfirmed
			? Localizer.GetString( ( "Command '{0}' is executed", "Befehl '{0}' ist ausgeführt" ), this.code )
			: Localizer.GetString( ( "Command '{0}' is sent", "Befehl '{0}' ist gesendet" ), this.code );

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "Command '{0}' is failed!", "Befehl '{0}' ist fehlgeschlagen!" ), code );

		/// <summary>
		/// Whether the command is confirmed
		/// </summary>
		public bool IsConfirmed { get; private set; }

		/// <summary>
		/// Creates task to send a specified command with timeout with socket instance of module item
		/// </summary>
		public BksTaskSendCommand( Controls.ModuleItem item, BksCommandCode code, double timeout )
			: base( item )
		{
			this.code = code;
			this.timeout = timeout;

			// Stays false unless a confirmation wait succeeds, so the finish message reads "sent".
			IsConfirmed = false;
		}

		/// <summary>
		/// Creates task to send a specified command without waiting for confirmation with socket instance of module item
		/// </summary>
		public BksTaskSendCommand( Controls.ModuleItem item, BksCommandCode code )
			: this( item, code, 0.0 )
		{

		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket )
		{
			// Only a positive timeout waits for confirmation; zero or negative just sends the
			// command.
			if( timeout > 0.0 )
			{
				socket.ExecuteCommandWithSuccess( code, timeout );

				// Set only after the wait succeeds; if the wait throws, the command stays
				// unconfirmed.
				IsConfirmed = true;
			}
			else
			{
				socket.SendCommand( code );
			}
		}
	}
}
