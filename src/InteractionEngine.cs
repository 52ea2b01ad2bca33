/*
 * Runs module discovery and task execution for one communication port on its own thread. The
 * constructor keeps the first connection type that accepts the port. ExecuteTask ends the engine
 * it replaces, initializes the connection, and loops until termination. On each pass, a pending
 * search flag triggers a search that reconciles the known modules; otherwise each module runs at
 * most one queued task. Listeners get the nested events, and the connection is deinitialized when
 * the loop ends.
 */
namespace Melbevex
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Threading;
	using System.Linq;
	using Selvinex.IO;
	using Selvinex.Common;
	using Selvinex.BKS;


	public class InteractionEngine : TaskThread
	{
		public class StartSearchEvent : TimeEvent {
			internal StartSearchEvent(InteractionEngine engine) : base(engine) {
			}
		}

		public class FailSearchEvent : TimeEvent
		{
			public  Exception Fault { get; private set; }
			internal FailSearchEvent(InteractionEngine engine, Exception fault) : base(engine) {
				this.Fault = fault;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Fault.Message);
			}
		}

		public class FinishSearchEvent : TimeEvent
		{
			public InteractionModule[] Modules { get; private set; }
			public WarningInfo[] Warnings { get; private set; }
			internal FinishSearchEvent(InteractionEngine engine, InteractionModule[] modules, WarningInfo[] warnings) : base(engine) {
				this.Modules = modules;
				this.Warnings = warnings;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), string.Join<InteractionModule>(" ", this.Modules), this.Warnings.Length);
			}
		}

		public class AttachModuleEvent : TimeEvent {
			public InteractionModule Module { get; private set; }
			internal AttachModuleEvent(InteractionEngine engine, InteractionModule module) : base(engine) {
				this.Module = module;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Module);
			}
		}

		public class DetachModuleEvent : TimeEvent {
			public InteractionModule Module { get; private set; }
			internal DetachModuleEvent(InteractionEngine engine, InteractionModule module) : base(engine) {
				this.Module = module;
			}
			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Module);
			}
		}

		private bool search;
		private readonly InteractionEngineConnection connection;
		private readonly InteractionEngine previous;
		
		private event Action<StartSearchEvent> OnStartSearch = delegate {};
		private event Action<FailSearchEvent> OnFailSearch = delegate {};
		private event Action<FinishSearchEvent> OnFinishSearch = delegate {};
		private event Action<AttachModuleEvent> OnAttachModule = delegate {};
		private event Action<DetachModuleEvent> OnDetachModule = delegate {};
		
		public InteractionEngine(CommunicationPort port, InteractionEngine previous) : base(MainWindow.Current) {
			port.Unsubscribe(MainWindow.Current);
			port.Subscribe(MainWindow.Current);
			// Connection types are tried in this order and the first whose TryCreate accepts the
			// port is kept; a port none of them accepts throws NotSupportedException.
			if (!ServiceConnection.TryCreate(port, out this.connection) && !WebConnectionMulti.TryCreate(port, out this.connection) && !WebConnectionSingle.TryCreate(port, out this.connection) && !BusConnection.TryCreate(port, out this.connection) && !IolinkConnection.TryCreate(port, out this.connection) && !RtuConnection.TryCreate(port, out this.connection)) {
				throw new NotSupportedException();
			}
			(this.previous = previous)?.Unsubscribe(MainWindow.Current);
		}
		
		protected override void ExecuteTask() {
			try {
				// The replaced engine is asked to end before this connection is initialized; any
				// error from that is ignored so the new engine still starts.
				this.previous?.Terminate(2000);
			}
			catch {
			}
			this.connection.Initialize();
			this.InvokeSearch();
			var modules = new List<InteractionModule>();
			try {
				while (!this.Terminating) {
					if (this.search) {
						// Cleared before the search, so a search requested while it runs, or by a
						// listener of its events, runs again on the next pass.
						this.search = false;
						this.OnStartSearch(new StartSearchEvent(this));
						// Queued tasks of the known modules are dropped before searching, and a
						// last task not yet handled is asked to terminate.
						modules.ForEach(i => i.FlushTasks());
						(List<InteractionModule> Modules, List<WarningInfo> Warnings) result;
						try {
							result = this.connection.Search();
						}
						catch (ThreadAbortException) {
							Thread.ResetAbort();
							break;
						}
						catch (Exception e) {
							// A failed search still completes: listeners get FailSearchEvent, then
							// the pass goes on with no modules and one warning, so known modules
							// other than demo ones are detached below.
							this.OnFailSearch(new FailSearchEvent(this, e));
							result = (new List<InteractionModule>(), new List<WarningInfo>() { new WarningInfo(Localizer.GetString(("The module search aborted due to an error!", "Die Modulsuche wurde aufgrund eines Fehlers abgebrochen!")))});
						}
						int demo = 0;
						// Each embedded resource found for .prmx becomes a demo module on a
						// virtual socket, named Demo #1, Demo #2 and so on in the order found.
						foreach (var stream in Utils.FindResources(Assembly.GetExecutingAssembly(), ".prmx")) {
							result.Modules.Add(new BksModule(new VirtualSocket(new HilscherEthernetip(0x0), stream), $"Demo #{++demo}"));
						}
						this.OnFinishSearch(new FinishSearchEvent(this, result.Modules.ToArray(), result.Warnings.ToArray()));
						// Known modules that are shut down or missing from the result are
						// detached; with known A and B and result B and C, A is detached and C
						// attached below, while B keeps its existing instance.
						foreach (var module in modules.FindAll(i => i.Shutdown || result.Modules.TrueForAll(j => j.Identifier != i.Identifier))) {
							modules.Remove(module);
							this.OnDetachModule(new DetachModuleEvent(this, module));
						}
						foreach (var module in result.Modules.FindAll(i => modules.TrueForAll(j => j.Identifier != i.Identifier))) {
							modules.Add(module);
							this.OnAttachModule(new AttachModuleEvent(this, module));
						}
					}
					else {
						var idle = true;
						// Walking backwards lets a shut-down module be removed without skipping
						// the next one, and each module runs at most one queued task per pass.
						for (var i = modules.Count - 1; i >= 0 && !this.Terminating; i--) {
							var module = modules[i];
							if (module.Shutdown) {
								modules.Remove(module);
								this.OnDetachModule(new DetachModuleEvent(this, module));
							}
							else if (module.DequeueTask(out var task)) {
								try {
									task.Execute();
								}
								catch (ThreadAbortException) {
									// An abort during a task is cleared and ends only this pass
									// over the modules; the outer loop goes on unless Terminating
									// is set.
									Thread.ResetAbort();
									break;
								}
								finally {
									idle = false;
								}
							}
						}
						if (!this.Terminating) {
							// Sleeping 1 when no task ran keeps an idle loop from spinning; 0 only
							// yields after work.
							Thread.Sleep(idle ? 1 : 0);
						}
					}
				}
			}
			finally {
				// The port is released however the loop ends.
				this.connection.Deinitialize();
			}
		}

		public override void Subscribe(IListener listener) {
			base.Subscribe(listener);
			this.OnStartSearch += listener.OnEvent;
			this.OnFailSearch += listener.OnEvent;
			this.OnFinishSearch += listener.OnEvent;
			this.OnAttachModule += listener.OnEvent;
			this.OnDetachModule += listener.OnEvent;
		}

		public override void Unsubscribe(IListener listener) {
			base.Unsubscribe(listener);
			this.OnStartSearch -= listener.OnEvent;
			this.OnFailSearch -= listener.OnEvent;
			this.OnFinishSearch -= listener.OnEvent;
			this.OnAttachModule -= listener.OnEvent;
			this.OnDetachModule -= listener.OnEvent;
		}
		
		/// <summary>
		/// Only sets the flag; the search starts at the loop's next pass, after any running task
		/// returns.
		/// </summary>
		public void InvokeSearch() {
			this.search = true;
		}

		public void InvokeTermination() {
			this.Terminating = true;
		}
	}
}
