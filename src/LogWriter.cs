/*
 * Writes queued log lines to a file on its own thread; Append only queues text, which the loop
 * writes in order, sleeping 1 ms when the queue is empty.
 */
namespace Melbevex
{
	using System;
	using System.Collections.Concurrent;
	using System.IO;
	using System.Threading;
	using Selvinex.Common;


	public class LogWriter : TaskThread
	{
		private readonly string file;
		private readonly ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
		
		public LogWriter(string file) : base(MainWindow.Current) {
			this.file = file;
		}

		protected override void ExecuteTask() {
			// StreamWriter with a path creates the file or overwrites an existing one.
			using (var writer = new StreamWriter(this.file)) {
				while (!this.Terminating) {
					if (this.queue.TryDequeue(out var text)) {
						writer.WriteLine(text);
					}
					else {
						Thread.Sleep(1);
					}
				}
			}
		}
		
		public void Append(string text, DateTime time) {
			this.queue.Enqueue($"{time:HH:mm:ss.fff}\t{text}");
		}
		
		/// <summary>
		/// Each inner exception gets one more "- " prefix: the outer message, then "- " for its
		/// inner one, then "- - ", with ErrorInfo notices at the same indent as their message.
		/// </summary>
		public void Append(Exception exception, DateTime time) {
			var indent = string.Empty;
			do {
				this.Append(indent + exception.Message, time);
				if (exception is ErrorInfo errorInfo) {
					Array.ForEach(errorInfo.Notices, i => this.Append(indent + i, time));
				}
				indent += "- ";
			}
			while ((exception = exception.InnerException) != null);
		}
		
		public void Append(WarningInfo warning, DateTime time) {
			this.Append(warning.Message, time);
			Array.ForEach(warning.Notices, i => this.Append("- " + i, time));
		}
	}
}
