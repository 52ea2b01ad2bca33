// Stands in for the maker's BKS library (replacement written for this project): the socket of a module behind the CAN
// service interface. Like every BksSocket it works on ONE simulated module that it holds, not on the device behind the
// CAN port.
namespace Selvinex.BKS
{
	using Selvinex.IO;


	/// <summary>
	/// A socket on the CAN service channel; it holds the SERVICE control authority when the module grants it.
	/// </summary>
	public class ServiceSocket : BksSocket
	{
		public ServiceSocket(CanPort port)
			: base(port, BksControlAuthority.SERVICE, new SimulatedModule(true, null)) {
		}

		/// <summary>
		/// Each exchange takes the frames waiting on the CAN port, so that its listeners hear them.
		/// </summary>
		private protected override void Exchange() {
			this.DropIncoming();
			base.Exchange();
		}

		/// <summary>
		/// Drops every frame that waits on the CAN port.
		/// </summary>
		public void DropIncoming() {
			while ((this.Port as CanPort).Receive(out _)) {
			}
		}
	}
}
