// Stands in for the maker's Common library (replacement written for this project): a background worker thread with events.
namespace Selvinex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Threading;


	/// <summary>
	/// Runs ExecuteTask on a background thread and tells its listeners when it starts, finishes
	/// or fails and what it reports on the way.
	/// </summary>
	public abstract class TaskThread
	{
		public class StartEvent : TimeEvent
		{
			internal StartEvent(TaskThread sender) : base(sender) {
			}
		}

		public class FinishEvent : TimeEvent
		{
			internal FinishEvent(TaskThread sender) : base(sender) {
			}
		}

		public class FailEvent : TimeEvent
		{
			public Exception Fault { get; private set; }
			internal FailEvent(TaskThread sender, Exception fault) : base(sender) {
				this.Fault = fault;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Fault.Message);
			}
		}

		public class MessageEvent : TimeEvent
		{
			public string Message { get; private set; }
			internal MessageEvent(TaskThread sender, string message) : base(sender) {
				this.Message = message;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Message);
			}
		}

		public class ErrorEvent : TimeEvent
		{
			public Exception Error { get; private set; }
			internal ErrorEvent(TaskThread sender, Exception error) : base(sender) {
				this.Error = error;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Error.Message);
			}
		}

		public class WarningEvent : TimeEvent
		{
			public WarningInfo Warning { get; private set; }
			internal WarningEvent(TaskThread sender, WarningInfo warning) : base(sender) {
				this.Warning = warning;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Warning.Message);
			}
		}

		private readonly List<IListener> listeners = new List<IListener>();
		private Thread thread;
		private volatile bool running;
		private volatile bool terminating;

		/// <summary>
		/// True from Launch until ExecuteTask has returned or thrown and the last event is sent.
		/// </summary>
		public bool Running { get { return this.running; } }

		/// <summary>
		/// Set by Terminate; ExecuteTask polls it to leave its loop.
		/// </summary>
		public bool Terminating {
			get { return this.terminating; }
			protected set { this.terminating = value; }
		}

		protected TaskThread(params IListener[] listeners) {
			Array.ForEach(listeners, i => this.Subscribe(i));
		}

		protected abstract void ExecuteTask();

		public void Launch() {
			this.running = true;
			this.thread = new Thread(this.Run) { IsBackground = true, Name = this.GetType().Name };
			this.thread.Start();
		}

		/// <summary>
		/// Asks the thread to stop and waits up to timeout milliseconds for it to end.
		/// </summary>
		public void Terminate(int timeout) {
			this.terminating = true;
			var current = this.thread;
			if (current != null && current != Thread.CurrentThread) {
				current.Join(timeout);
			}
		}

		public virtual void Subscribe(IListener listener) {
			lock (this.listeners) {
				this.listeners.Add(listener);
			}
		}

		public virtual void Unsubscribe(IListener listener) {
			lock (this.listeners) {
				this.listeners.Remove(listener);
			}
		}

		protected void Message(string text) {
			this.Send(new MessageEvent(this, text));
		}

		private void Run() {
			try {
				this.Send(new StartEvent(this));
				this.ExecuteTask();
				this.Send(new FinishEvent(this));
			}
			catch (Exception e) {
				this.Send(new FailEvent(this, e));
			}
			finally {
				this.running = false;
			}
		}

		private void Send(TimeEvent e) {
			IListener[] current;
			lock (this.listeners) {
				current = this.listeners.ToArray();
			}
			Array.ForEach(current, i => i.OnEvent(e));
		}
	}
}
