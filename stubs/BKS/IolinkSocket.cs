// Stands in for the maker's BKS library (replacement written for this project): the socket of a module on an IO-Link
// master port. Like every BksSocket it works on ONE simulated module that it holds, not on the IO-Link device.
namespace Selvinex.BKS
{
	using Selvinex.IO;


	/// <summary>
	/// A socket on an IO-Link port; it holds the FIELDBUS control authority when the module grants it.
	/// </summary>
	public class IolinkSocket : BksSocket
	{
		public IolinkSocket(IolinkPort port)
			: base(port, BksControlAuthority.FIELDBUS, new SimulatedModule(true, null)) {
		}
	}
}
