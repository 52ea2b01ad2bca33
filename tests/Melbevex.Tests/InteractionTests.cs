/*
 * Tests of an InteractionModule's task queue and of how an InteractionTask runs, with the test
 * thread calling Enqueue, DequeueTask and Execute itself. The fixtures are a minimal module, a
 * task that runs a given body, and a listener that records every event it gets. The tests check
 * the order in which queued tasks come out and when the module counts as idle. They also check
 * what a flush does to queued and already dequeued tasks, and which events and end state each way
 * a body can end produces.
 */
namespace Melbevex.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Selvinex.Common;
	using Xunit;


	/// <summary>
	/// The task queue of a module and the run of a task, as the engine thread drives them.
	/// </summary>
	public class InteractionTests
	{
		private class Module : InteractionModule
		{
			public Module() : base("M") {
			}
			/// <summary>
			/// None of these tests asks the module for an item, so it makes none.
			/// </summary>
			public override IInteractionModuleItem CreateItem() {
				return null;
			}
		}

		private class Task : InteractionTask
		{
			private readonly Action body;
			/// <summary>
			/// The listeners go to the base class, which sends them the task's events; the body
			/// stands for the task's work.
			/// </summary>
			public Task(InteractionModule module, Action body, params IListener[] listeners) : base(module, listeners) {
				this.body = body;
			}
			protected override void ExecuteTask() {
				this.AssertExecution();
				this.body();
			}
		}

		private class Listener : IListener
		{
			/// <summary>
			/// Kept in arrival order so that a test can compare the sequence of event types.
			/// </summary>
			public readonly List<TimeEvent> Events = new List<TimeEvent>();
			public void OnEvent(TimeEvent e) {
				this.Events.Add(e);
			}
		}

		[Fact]
		public void ModuleHandsOutQueuedTasksInOrderAndResetsThem() {
			var module = new Module();
			var first = new Task(module, () => { });
			// A task that has already finished and is queued again goes back to the Ready state.
			first.Execute();
			module.EnqueueTask(first);
			Assert.Equal(InteractionTaskState.Ready, first.State);
			var second = new Task(module, () => { });
			second.Enqueue();
			Assert.False(module.IsIdle);
			Assert.True(module.DequeueTask(out var a));
			Assert.True(module.DequeueTask(out var b));
			Assert.Equal(new[] { first, second }, new[] { a, b });
			// Dequeued but not started yet: still busy.
			Assert.False(module.IsIdle);
			// Running the last dequeued task is what makes the module idle again.
			b.Execute();
			Assert.True(module.IsIdle);
			Assert.False(module.DequeueTask(out var none));
			Assert.Null(none);
		}

		[Fact]
		public void FlushTasksDropsWhatIsQueued() {
			var module = new Module();
			new Task(module, () => { }).Enqueue();
			new Task(module, () => { }).Enqueue();
			module.FlushTasks();
			Assert.False(module.DequeueTask(out _));
			Assert.True(module.IsIdle);

			// A task dequeued but not yet started when the flush comes cancels once it runs.
			new Task(module, () => { }).Enqueue();
			Assert.True(module.DequeueTask(out var dequeued));
			module.FlushTasks();
			dequeued.Execute();
			Assert.Equal(InteractionTaskState.Canceled, dequeued.State);
			// Queued again, it runs through.
			dequeued.Enqueue();
			Assert.True(module.DequeueTask(out _));
			dequeued.Execute();
			Assert.Equal(InteractionTaskState.Finished, dequeued.State);
		}

		[Fact]
		public void ExecuteSendsStartThenFinish() {
			var listener = new Listener();
			var task = new Task(new Module(), () => { }, listener);
			task.Execute();
			Assert.Equal(InteractionTaskState.Finished, task.State);
			Assert.Equal(new[] { typeof(InteractionTask.StartEvent), typeof(InteractionTask.FinishEvent) }, listener.Events.Select(i => i.GetType()));
			Assert.All(listener.Events, i => Assert.Same(task, i.Sender));
		}

		[Fact]
		public void ExecuteEndsCanceledOnCancellationAndFailedOnOtherFaults() {
			var listener = new Listener();
			var canceled = new Task(new Module(), () => throw new OperationCanceledException(), listener);
			canceled.Execute();
			Assert.Equal(InteractionTaskState.Canceled, canceled.State);
			Assert.IsType<InteractionTask.CancelEvent>(listener.Events.Last());

			var fault = new InvalidOperationException();
			var failed = new Task(new Module(), () => throw fault, listener);
			failed.Execute();
			Assert.Equal(InteractionTaskState.Failed, failed.State);
			Assert.Same(fault, Assert.IsType<InteractionTask.FailEvent>(listener.Events.Last()).Fault);
			// The shared listener got two events from each of the two runs: a start, then its
			// cancel or fail.
			Assert.Equal(4, listener.Events.Count);
		}
	}
}
