using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex
{
	/// <summary>
	/// Executes a task of a socket
	/// </summary>
	public abstract class BksTask : InteractionTask
	{
		/// <summary>
		/// Creates a task to execute interaction with a module and instructs main window as a listener
		/// </summary>
		public BksTask( Controls.ModuleItem item )
			: base( item.Module as BksModule, MainWindow.Current )
		{

		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTask() => ExecuteTaskWithSocket( ( Module as BksModule ).Socket );

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected abstract void ExecuteTaskWithSocket( BksSocket socket );
	}
}
