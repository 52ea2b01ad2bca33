// Stands in for the maker's IO library (replacement written for this project): the drivers of the Hilscher fieldbus cards
// (PROFINET, EtherNet/IP, EtherCAT). Device drivers are not rebuilt: each scan finds no card, and a port constructs (as the
// demo modules need) with no slaves but cannot be opened or used.
namespace Selvinex.IO
{
	public class HilscherProfinet : ProfinetPort
	{
		public override CyclicPortSlave[] Slaves => new CyclicPortSlave[0];

		public HilscherProfinet(int channel) : base(CommunicationPortInterfaceVendor.Hilscher, channel) {
		}

		protected override void OpenPort() => throw this.DriverMissing();
		protected override void ClosePort() => throw this.DriverMissing();
		protected override void FlushPort() => throw this.DriverMissing();
	}


	public class HilscherEthernetip : EthernetipPort
	{
		public override CyclicPortSlave[] Slaves => new CyclicPortSlave[0];

		public HilscherEthernetip(int channel) : base(CommunicationPortInterfaceVendor.Hilscher, channel) {
		}

		protected override void OpenPort() => throw this.DriverMissing();
		protected override void ClosePort() => throw this.DriverMissing();
		protected override void FlushPort() => throw this.DriverMissing();
	}


	public class HilscherEthercat : EthercatPort
	{
		public override CyclicPortSlave[] Slaves => new CyclicPortSlave[0];

		public HilscherEthercat(int channel) : base(CommunicationPortInterfaceVendor.Hilscher, channel) {
		}

		protected override void OpenPort() => throw this.DriverMissing();
		protected override void ClosePort() => throw this.DriverMissing();
		protected override void FlushPort() => throw this.DriverMissing();
	}


	public static class HilscherProfinetScan
	{
		public static int[] GetAvailable() => new int[0];
	}


	public static class HilscherEthernetipScan
	{
		public static int[] GetAvailable() => new int[0];
	}


	public static class HilscherEthercatScan
	{
		public static int[] GetAvailable() => new int[0];
	}
}
