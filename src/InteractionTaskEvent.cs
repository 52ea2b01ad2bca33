/*
 * Base of the task events: the task is passed as the TimeEvent source and the message, possibly
 * null, is appended in ToString.
 */
namespace Melbevex
{
	using Selvinex.Common;

	
	public class InteractionTaskEvent : TimeEvent
	{
		public string Message { get; private set; }
		
		protected InteractionTaskEvent(InteractionTask task, string message) : base(task) {
			this.Message = message;
		}
		
		public override string ToString() {
			return Strings.WordSequence(base.ToString(), this.Message);
		}
	}
}
