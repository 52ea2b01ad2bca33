using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.IO;

namespace Melbevex
{
	/// <summary>
	/// Blinks visually on the socket to enable identification
	/// </summary>
	public class BksTaskSendWink : BksTask
	{
		/// <summary>
		/// Message to show if task is started properly
		/// </summary>
		protected override string StartMessage => Localizer.GetString( ( "Identifying the module...", "Modul wird identifiziert..." ) );

		/// <summary>
		/// Message to show if task is finished properly
		/// </summary>
		protected override string FinishMessage => Localizer.GetString( ( "The LED lights on the module blinked several times", "Die LED-Leuchten am Modul blinkten mehrmals" ) );

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "Failed to blink with LED lights!", "Mit LED-Leuchten zu blinken ist fehlgeschlagen!" ) );

		/// <summary>
		/// Creates task to blink with socket instance of module item
		/// </summary>
		public BksTaskSendWink( Controls.ModuleItem item )
			: base( item )
		{
			
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket ) => HmsHicp.SendWink( ( socket as WebSocket ).Info );
	}
}
