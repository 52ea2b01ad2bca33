// Stands in for the device (replacement written for this project): hands the build that the stand-in boot loader programmed to the simulated module behind the same port.
namespace Selvinex.Flash
{
	using System.Collections.Generic;
	using Selvinex.IO;


	/// <summary>
	/// The version text of the last build programmed whole behind a port, recorded by the
	/// boot loader stand-in when it leaves its flash mode and taken once by the simulated
	/// module when it restarts.
	/// </summary>
	public static class FlashedFirmware
	{
		private static readonly Dictionary<CommunicationPort, string> versions = new Dictionary<CommunicationPort, string>();

		public static void Record(CommunicationPort port, string version) {
			lock (versions)
				versions[port] = version;
		}

		/// <summary>
		/// True once after a build was recorded for the port; the record is then forgotten.
		/// </summary>
		public static bool TryTake(CommunicationPort port, out string version) {
			lock (versions)
				return versions.Remove(port, out version);
		}
	}
}
