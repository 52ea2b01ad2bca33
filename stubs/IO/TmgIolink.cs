// Stands in for the maker's IO library (replacement written for this project): the driver of the TMG IO-Link master. Device
// drivers are not rebuilt: the scan finds no master, and a port rebuilt from stored text constructs but cannot be opened or used.
namespace Selvinex.IO
{
	public class TmgIolink : IolinkPort
	{
		public TmgIolink(int channel) : base(CommunicationPortInterfaceVendor.TMG, channel) {
		}

		protected override void OpenPort() => throw this.DriverMissing();
		protected override void ClosePort() => throw this.DriverMissing();
		protected override void FlushPort() => throw this.DriverMissing();
		protected override byte[] ReadPort(ushort index, byte subindex) => throw this.DriverMissing();
	}


	public static class TmgIolinkScan
	{
		public static int[] GetAvailable() => new int[0];
	}
}
