namespace Melbevex.Tests
{
	using System.IO;
	using System.Text;
	using Melbevex.Controls;
	using Selvinex.BKS;
	using Xunit;


	/// <summary>
	/// The values that the input signal list shows for a received CAN frame.
	/// </summary>
	public class SignalTests
	{
		[Fact]
		public void InputValueShowsTheSignalBitsOfTheFrame() {
			var dbc = "BO_ 1088 Status: 8 BKS\n SG_ Flags : 0|16@1+ (1,0) [0|65535] \"\" Master\n SG_ Offset : 16|12@1- (1,0) [-2048|2047] \"\" Master\n";
			var values = DbcSignal.Load(new MemoryStream(Encoding.ASCII.GetBytes(dbc)))[0].Values;
			var flags = new InputValue(values[0]) { Frame = 0xFFFE_1234 };
			var offset = new InputValue(values[1]) { Frame = 0xFFFE_1234 };
			Assert.Equal("4660", flags.Value);
			// The 12 bits FFE are -2 for a signed signal.
			Assert.Equal("-2", offset.Value);
		}
	}
}
