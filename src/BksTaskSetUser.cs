using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex
{
	/// <summary>
	/// Tries to login with specified password to set a user level
	/// </summary>
	public class BksTaskSetUser : BksTask
	{
		/// <summary>
		/// Password to use for login
		/// </summary>
		private readonly string password;

		/// <summary>
		/// The user the module was before the login
		/// </summary>
		private BksUserLevel before;
		/// <summary>
		/// The user the module is after the login
		/// </summary>
		private BksUserLevel after;

		/// <summary>
		/// Message to show if task is finished properly
		/// </summary>
		protected override string FinishMessage => Localizer.GetString( ( after != before ? ( "The user is changed to {0}", "Der Nutzer ist zu {0} geändert" ) : ( "The user is {0}", "Der Nutzer ist {0}" ) ), after );

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "Failed to set the user!", "Den Nutzer zu setzen ist fehlgeschlagen!" ) );

		/// <summary>
		/// Creates task to set user with specified password and socket instance of module item
		/// </summary>
		public BksTaskSetUser( Controls.ModuleItem item, string password )
			: base( item )
		{
			this.password = password;
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket )
		{
			// The level is read before and after the login, so the finish message can tell whether
			// it changed.
			before = ( BksUserLevel )( int )socket.ReadParameter( BksParameterCode.actual_user ).GetValue();

			// A wrong password is only visible through an unchanged level if the write itself does
			// not throw.
			socket.WriteParameter( BksParameterCode.login, password );

			after = ( BksUserLevel )( int )socket.ReadParameter( BksParameterCode.actual_user ).GetValue();
		}
	}
}
