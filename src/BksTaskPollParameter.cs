using Selvinex.BKS;
using System;

namespace Melbevex
{
	/// <summary>
	/// Polls and requests a parameter of a socket repeatedly
	/// </summary>
	public class BksTaskPollParameter : BksTask
	{
		/// <summary>
		/// Timer to schedule the next poll
		/// </summary>
		private DateTime timer = DateTime.Now;

		/// <summary>
		/// Parameter requested by task
		/// </summary>
		private readonly AdiParameter parameter;

		/// <summary>
		/// Whether the poll can be sent, i.e. the scheduled time has passed
		/// </summary>
		public bool IsReady => this.timer <= DateTime.Now;

		/// <summary>
		/// Creates task to poll a copy of specified parameter with socket instance of module item
		/// </summary>
		public BksTaskPollParameter( Controls.ModuleItem item, AdiParameter parameter )
			: base( item )
		{
			this.parameter = parameter.Clone();
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket )
		{
			// Reads into the private clone, leaving the caller's parameter untouched.
			socket.ReadParameter( this.parameter );
		}

		/// <summary>
		/// Schedules the next poll of the parameter
		/// </summary>
		public void SetTimer( int milliseconds ) => this.timer = DateTime.Now.AddMilliseconds( milliseconds );
	}
}
