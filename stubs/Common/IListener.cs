// Stands in for the maker's Common library (replacement written for this project): the event listener interface.
namespace Selvinex.Common
{
	/// <summary>
	/// Receives the events of the objects it is subscribed to.
	/// </summary>
	public interface IListener
	{
		void OnEvent(TimeEvent e);
	}
}
