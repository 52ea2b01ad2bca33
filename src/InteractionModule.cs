/*
 * Holds a module's identifier, shutdown flag and a thread-safe queue of tasks that the engine
 * takes one at a time. The last dequeued task is kept so IsIdle and FlushTasks can tell whether it
 * was handled.
 */
namespace Melbevex
{
	using System.Collections.Concurrent;
	using Selvinex.Common;


	public abstract class InteractionModule
	{
		public string Identifier { get; private set; }
		public bool Shutdown { get { return this.shutdown; } }
		public bool IsIdle { get { return this.tasks.Count == 0 && (this.last == null || this.last.IsHandled); } }
		
		private readonly DebugLogger logger;
		private bool shutdown;
		private readonly ConcurrentQueue<InteractionTask> tasks = new ConcurrentQueue<InteractionTask>();
		private InteractionTask last;
        
		public InteractionModule(string identifier) {
			this.logger = new DebugLogger(this);
			this.Identifier = identifier;
		}

		public override string ToString() {
			return this.Identifier;
		}
		
		/// <summary>
		/// The engine removes a shut-down module on its next pass and raises DetachModuleEvent.
		/// </summary>
		public virtual void InvokeShutdown() {
			this.shutdown = true;
		}

		public abstract IInteractionModuleItem CreateItem();
		
		public void EnqueueTask(InteractionTask task) {
			// Resetting before queueing lets a task that already ran be queued again in the Ready
			// state.
			task.Reset();
			this.tasks.Enqueue(task);
		}

		public bool DequeueTask(out InteractionTask task) {
			if (this.tasks.TryDequeue(out task)) {
				this.last = task;
			}
			return task != null;
		}

		public void FlushTasks() {
			while (this.tasks.TryDequeue(out var _)) {
			}
			if (this.last != null && !this.last.IsHandled) {
				this.last.InvokeTermination();
			}
		}
	}
}
