// Stands in for the maker's BKS library (replacement written for this project): the socket of a module that is a slave
// on a fieldbus. Like every BksSocket it works on ONE simulated module that it holds, not on the slave device.
namespace Selvinex.BKS
{
	using Selvinex.Common;
	using Selvinex.IO;


	/// <summary>
	/// A socket on a fieldbus master for one of its slaves; it holds the FIELDBUS control authority when the module
	/// grants it.
	/// </summary>
	public class BusSocket : BksSocket
	{
		private readonly CyclicPortSlave slave;

		public BusSocket(CyclicPort port, CyclicPortSlave slave)
			: base(port, BksControlAuthority.FIELDBUS, new SimulatedModule(true, null)) {
			this.slave = slave;
		}

		public override string ToString() {
			return Strings.WordSequence(base.ToString(), this.slave);
		}
	}
}
