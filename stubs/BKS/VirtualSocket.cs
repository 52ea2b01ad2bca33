// Stands in for the maker's BKS library (replacement written for this project): the socket of a demo module. Like every
// BksSocket it works on ONE simulated module that it holds; this one takes its values from a .prmx file.
namespace Selvinex.BKS
{
	using System.IO;
	using Selvinex.IO;


	/// <summary>
	/// A socket whose module has the values of a .prmx stream (as AdiParameter.SaveRawData writes it, in the byte order
	/// of its header); it holds the FIELDBUS control authority of the port it nominally sits on when the module grants
	/// it.
	/// </summary>
	public class VirtualSocket : BksSocket
	{
		public VirtualSocket(CommunicationPort port, Stream stream)
			: base(port, BksControlAuthority.FIELDBUS, Load(stream)) {
		}

		private static SimulatedModule Load(Stream stream) {
			var data = AdiParameter.LoadRawData(stream, out bool? intelFormat, out _);
			return new SimulatedModule(intelFormat ?? true, data);
		}
	}
}
