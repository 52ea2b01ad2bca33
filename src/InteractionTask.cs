/*
 * Base for a unit of work run by the engine from a module's queue. Execute raises StartEvent, runs
 * ExecuteTask, then raises FinishEvent, or CancelEvent or FailEvent when it throws. Each of these
 * event classes sets the task's State in its constructor, so the state changes before listeners
 * see the event. Subclasses report through Message, Progress, Error and Warning, and check for
 * termination with Idle and AssertExecution.
 */
namespace Melbevex
{
	using System;
	using System.Threading;
	using Selvinex.Common;

	
	public abstract class InteractionTask
	{
		public class StartEvent : InteractionTaskEvent
		{
			internal StartEvent(InteractionTask task) : base(task, task.StartMessage) {
				task.State = InteractionTaskState.Started;
			}
		}

		public class FinishEvent : InteractionTaskEvent
		{
			internal FinishEvent(InteractionTask task) : base(task, task.FinishMessage) {
				task.State = InteractionTaskState.Finished;
			}
		}
		
		public class CancelEvent : InteractionTaskEvent
		{
			internal CancelEvent(InteractionTask task) : base(task, task.CancelMessage) {
				task.State = InteractionTaskState.Canceled;
			}
		}

		public class FailEvent : InteractionTaskEvent
		{
			public  Exception Fault { get; private set; }
			internal FailEvent(InteractionTask task, Exception fault) : base(task, task.FailMessage) {
				this.Fault = fault;
				task.State = InteractionTaskState.Failed;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Fault.Message);
			}
		}
		
		public class MessageEvent : InteractionTaskEvent
		{
			internal MessageEvent(InteractionTask task, string text) : base(task, text) {
			}
		}

		public class ProgressEvent : InteractionTaskEvent
		{
			public  int Value { get; private set; }
			public  object Attachment { get; private set; }
			internal ProgressEvent(InteractionTask task, int value, object attachment) : base(task, string.Empty) {
				this.Value = value;
				this.Attachment = attachment;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Value);
			}
		}
		
		public class ErrorEvent : InteractionTaskEvent
		{
			public Exception Error { get; private set; }
			internal ErrorEvent(InteractionTask task, Exception error, string text) : base(task, text) {
				this.Error = error;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Error.Message);
			}
		}
		
		public class WarningEvent : InteractionTaskEvent
		{
			public string[] Notices { get; private set; }
			internal WarningEvent(InteractionTask task, string text, string[] notices) : base(task, text) {
				this.Notices = notices;
			}
		}

		public InteractionModule Module { get; private set; }
		public InteractionTaskState State { get; private set; }
		/// <summary>
		/// Any state ordered after Ready in the enum counts as handled; Reset returns a task to
		/// Ready.
		/// </summary>
		public bool IsHandled { get { return this.State > InteractionTaskState.Ready; } }
		
		private event Action<StartEvent> OnStart = delegate {};
		private event Action<FinishEvent> OnFinish = delegate {};
		private event Action<CancelEvent> OnCancel = delegate {};
		private event Action<FailEvent> OnFail = delegate {};
		private event Action<MessageEvent> OnMessage = delegate {};
		private event Action<ProgressEvent> OnProgress = delegate {};
		private event Action<ErrorEvent> OnError = delegate {};
		private event Action<WarningEvent> OnWarning = delegate {};
		
		/// <summary>
		/// Set by InvokeTermination, cleared by Reset, and acted on only where a subclass calls
		/// Idle or AssertExecution.
		/// </summary>
		private bool termination;
		
		/// <summary>
		/// Each listener given here is subscribed to all eight task events.
		/// </summary>
		public InteractionTask(InteractionModule module, params IListener[] listeners) {
			this.Module = module;
			Array.ForEach(listeners, i => this.Subscribe(i));
		}
		
		public override string ToString() {
			return Strings.WordSequence(this.GetType().Name, this.Module);
		}
		
		protected abstract void ExecuteTask();
		
		/// <summary>
		/// Texts for the start, finish, cancel and fail events; null unless a subclass overrides
		/// them.
		/// </summary>
		protected virtual string StartMessage { get { return null; } }
		
		protected virtual string FinishMessage { get { return null; } }
		
		protected virtual string CancelMessage { get { return null; } }
		
		protected virtual string FailMessage { get { return null; } }

		public void Enqueue() {
			this.Module.EnqueueTask(this);
		}
		
		public void Reset() {
			this.State = InteractionTaskState.Ready;
			this.termination = false;
		}

		/// <summary>
		/// Waits until delay milliseconds pass or termination is requested, checking every
		/// delay/100 ms capped at 1000: a delay of 5000 checks every 50 ms, while a delay under 100
		/// gives Sleep(0) and only yields. It returns without throwing, so a caller must still call
		/// AssertExecution to cancel.
		/// </summary>
		protected void Idle(int delay) {
			var tick = DateTime.Now.AddMilliseconds(delay);
			while (tick > DateTime.Now && !this.termination) {
				Thread.Sleep(Math.Min(delay / 100, 1000));
			}
		}
		
		public void Execute() {
			try {
				// A termination requested after the task was queued, even before it started,
				// cancels it at its first AssertExecution.
				this.OnStart(new StartEvent(this));
				this.ExecuteTask();
				this.OnFinish(new FinishEvent(this));
			}
			catch (OperationCanceledException) {
				this.OnCancel(new CancelEvent(this));
			}
			catch (Exception e) {
				this.OnFail(new FailEvent(this, e));
			}
		}

		protected void Message(string text) {
			this.OnMessage(new MessageEvent(this, text));
		}

		protected void Progress(int value, object attachment = null) {
			this.OnProgress(new ProgressEvent(this, value, attachment));
		}
		
		protected void Error(Exception error, string text) {
			this.OnError(new ErrorEvent(this, error, text));
		}

		protected void Warning(string text, params string[] notices) {
			this.OnWarning(new WarningEvent(this, text, notices));
		}

		public virtual void Subscribe(IListener listener) {
			this.OnStart += listener.OnEvent;
			this.OnFinish += listener.OnEvent;
			this.OnCancel += listener.OnEvent;
			this.OnFail += listener.OnEvent;
			this.OnMessage += listener.OnEvent;
			this.OnProgress += listener.OnEvent;
			this.OnError += listener.OnEvent;
			this.OnWarning += listener.OnEvent;
		}
		
		public void InvokeTermination() {
			this.termination = true;
		}
		
		/// <summary>
		/// Throws OperationCanceledException once termination is requested, at whatever points a
		/// subclass calls it.
		/// </summary>
		protected void AssertExecution() {
			if (this.termination) {
				throw new OperationCanceledException();
			}
		}
	}
}
