// Stands in for the maker's Common library (replacement written for this project): the event base class.
namespace Selvinex.Common
{
	using System;


	/// <summary>
	/// An event that remembers who sent it and when it was created.
	/// </summary>
	public class TimeEvent
	{
		public object Sender { get; private set; }
		public DateTime Time { get; private set; }

		public TimeEvent(object sender) {
			this.Sender = sender;
			this.Time = DateTime.Now;
		}

		public override string ToString() {
			return Strings.WordSequence(this.GetType().Name, this.Sender);
		}
	}
}
