using Selvinex.BKS;
using Selvinex.Common;
using System.Threading;

namespace Melbevex
{
	/// <summary>
	/// Retrieves a history message from a socket
	/// </summary>
	public class BksTaskReadHistory : BksTask
	{
		/// <summary>
		/// Message to show if task is finished properly
		/// </summary>
		protected override string FinishMessage => Localizer.GetString( ( "History #{0} = {1}", "Diagnosespeicher #{0} = {1}" ), Index, Text );

		/// <summary>
		/// Message to show if task is finished by exception
		/// </summary>
		protected override string FailMessage => Localizer.GetString( ( "Failed to read out the history at index {0}!", "Den Diagnosespeicher beim Index {0} auszulesen ist fehlgeschlagen!" ), Index );

		/// <summary>
		/// One-based index of the history message
		/// </summary>
		public int Index { get; private set; }

		/// <summary>
		/// Retrieved Text that is empty, if retrieval is failed
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		/// Creates task to request a history message at index with socket instance of module item
		/// </summary>
		public BksTaskReadHistory( Controls.ModuleItem item, int index )
			: base( item )
		{
			Index = index;
		}

		/// <summary>
		/// Executes the task with socket instance
		/// </summary>
		protected override void ExecuteTaskWithSocket( BksSocket socket )
		{
			// Requesting the entry by index fills the message buffer, which is read afterwards.
			socket.WriteParameter( BksParameterCode.sys_msg_req, ( double )Index );

			var buffer = socket.ReadParameter( BksParameterCode.sys_msg_buffer );

			var timeout = System.DateTime.Now.AddSeconds( 1.0 );

			// While the text starts with "read" the buffer is still busy, so it is polled every 10
			// ms for at most about one second. After the timeout the text may still be that
			// placeholder.
			while( buffer.GetText().StartsWith( "read" ) && timeout > System.DateTime.Now )
			{
				Thread.Sleep( 10 );

				socket.ReadParameter( buffer );
			}

			// The text is trimmed, so trailing padding from the buffer is removed.
			Text = buffer.GetText().Trim();
		}
	}
}
