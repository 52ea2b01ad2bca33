using Selvinex.BKS;

namespace Melbevex
{
	/// <summary>
	/// Drops all packages received by service socket to cleanup software and network buffers
	/// </summary>
	public class BksTaskDropIncoming : BksTask
	{
		/// <summary>
		/// Creates a task to drop incoming packages with socket instance of module item
		/// </summary>
		public BksTaskDropIncoming( Controls.ModuleItem item )
			: base( item )
		{
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket ) => ( socket as ServiceSocket ).DropIncoming();
	}
}
