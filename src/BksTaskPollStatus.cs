using Selvinex.BKS;
using System;

namespace Melbevex
{
	/// <summary>
	/// Polls a status of a socket repeatedly
	/// </summary>
	public class BksTaskPollStatus : BksTask
	{
		/// <summary>
		/// Timer to schedule the next poll
		/// </summary>
		private DateTime timer = DateTime.Now;

		/// <summary>
		/// Whether the poll can be sent, i.e. the scheduled time has passed
		/// </summary>
		public bool IsReady => this.timer <= DateTime.Now;

		/// <summary>
		/// Creates task to request a status with socket instance of module item
		/// </summary>
		public BksTaskPollStatus( Controls.ModuleItem item )
			: base( item )
		{

		}
		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket ) => socket.ReadStatus();

		/// <summary>
		/// Schedules the next poll of the status
		/// </summary>
		public void SetTimer( int milliseconds ) => this.timer = DateTime.Now.AddMilliseconds( milliseconds );
	}
}
