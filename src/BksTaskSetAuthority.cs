using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex
{
	/// <summary>
	/// Sets an indicated authority to a socket e.g. to request mastership
	/// </summary>
	public class BksTaskSetAuthority : BksTask
	{
		/// <summary>
		/// Authority indicated by task
		/// </summary>
		private readonly BksControlAuthority authority;

		/// <summary>
		/// Message to show if task is finished properly
		/// </summary>
		protected override string FinishMessage => Localizer.GetString( ( "The control authority is {0}", "Die Steuerhoheit ist {0}" ), this.authority );

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "Failed to set the control authority!", "Die Steuerhoheit zu setzen ist fehlgeschlagen!" ) );

		/// <summary>
		/// Creates task to set an indicated authority with socket instance of module item
		/// </summary>
		public BksTaskSetAuthority( Controls.ModuleItem item, BksControlAuthority authority )
			: base( item )
		{
			// The finish message reports the requested authority, not one read back from the
			// module.
			this.authority = authority;
		}

		/// <summary>
		/// Creates task to request the default authority with socket instance of module item
		/// </summary>
		public BksTaskSetAuthority( Controls.ModuleItem item )
			: this( item, ( item.Module as BksModule ).Socket.WriteAuthority )
		{

		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket ) => socket.SetAuthority( authority );
	}
}
