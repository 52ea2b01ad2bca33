namespace Melbevex.Tests
{
	using System.Net;
	using Selvinex.IO;
	using Xunit;


	/// <summary>
	/// The last used ports are stored as text and read back at startup (RegistrySettings.GetLastPortList).
	/// </summary>
	public class SingleEthernetPortTests
	{
		[Fact]
		public void StoredTextGivesBackThePortWithItsHost() {
			string text = new SingleEthernetPort(IPAddress.Parse("192.0.2.7")).ToString();

			// GetLastPortList tries CommunicationPort.TryParse first; it must leave this text to SingleEthernetPort.
			Assert.False(CommunicationPort.TryParse(text, out _));
			Assert.True(SingleEthernetPort.TryParse(text, out SingleEthernetPort port));
			Assert.Equal(IPAddress.Parse("192.0.2.7"), port.Host);
		}

		[Fact]
		public void TextOfAnotherFormIsRefused() {
			string text = new GenericEthernet().ToString();

			Assert.False(SingleEthernetPort.TryParse(text, out SingleEthernetPort port));
			Assert.Null(port);
			Assert.False(SingleEthernetPort.TryParse(text + " host", out port));
		}
	}
}
