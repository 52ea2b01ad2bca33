// Stands in for the maker's IO library (replacement written for this project): the drivers of the CAN adapters (ESD, Vector,
// PEAK, IXXAT, IXXAT simplyCAN, Softing). Device drivers are not rebuilt: each scan finds no adapter, and a port rebuilt from
// stored text constructs but cannot be opened or used.
namespace Selvinex.IO
{
	/// <summary>
	/// A CAN port whose driver is not present; every use of the adapter fails.
	/// </summary>
	public abstract class CanDriverStandIn : CanPort
	{
		protected CanDriverStandIn(CommunicationPortInterfaceVendor vendor, int channel, CanPortBaudRate rate) : base(vendor, channel, rate) {
		}

		protected override void OpenPort() => throw this.DriverMissing();
		protected override void ClosePort() => throw this.DriverMissing();
		protected override void FlushPort() => throw this.DriverMissing();
		protected override void SendPort(CanFrame frame) => throw this.DriverMissing();
		protected override bool ReceivePort(out CanFrame frame) => throw this.DriverMissing();
		protected override void AcceptPort(uint first, uint last) => throw this.DriverMissing();
	}


	public class EsdCan : CanDriverStandIn
	{
		public EsdCan(int channel, CanPortBaudRate rate) : base(CommunicationPortInterfaceVendor.ESD, channel, rate) {
		}
	}


	public class VectorCan : CanDriverStandIn
	{
		public VectorCan(int channel, CanPortBaudRate rate) : base(CommunicationPortInterfaceVendor.Vector, channel, rate) {
		}
	}


	public class PeakCan : CanDriverStandIn
	{
		public PeakCan(int channel, CanPortBaudRate rate) : base(CommunicationPortInterfaceVendor.PEAK, channel, rate) {
		}
	}


	public class IxxatCan : CanDriverStandIn
	{
		public IxxatCan(int channel, CanPortBaudRate rate) : base(CommunicationPortInterfaceVendor.IXXAT, channel, rate) {
		}
	}


	public class IxxatSimplyCan : CanDriverStandIn
	{
		public IxxatSimplyCan(int channel, CanPortBaudRate rate) : base(CommunicationPortInterfaceVendor.IXXATSimply, channel, rate) {
		}
	}


	public class SoftingCan : CanDriverStandIn
	{
		public SoftingCan(int channel, CanPortBaudRate rate) : base(CommunicationPortInterfaceVendor.Softing, channel, rate) {
		}
	}


	public static class EsdCanScan
	{
		public static int[] GetAvailable() => new int[0];
	}


	public static class VectorCanScan
	{
		public static int[] GetAvailable() => new int[0];
	}


	public static class PeakCanScan
	{
		public static int[] GetAvailable() => new int[0];
	}


	public static class IxxatCanScan
	{
		public static int[] GetAvailable() => new int[0];
	}


	public static class IxxatSimplyCanScan
	{
		public static int[] GetAvailable() => new int[0];
	}


	public static class SoftingCanScan
	{
		public static int[] GetAvailable() => new int[0];
	}
}
