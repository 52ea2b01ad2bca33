namespace Melbevex.Tests
{
	using Selvinex.BKS;
	using Selvinex.Common;
	using Xunit;


	/// <summary>
	/// The events that a module keeps from its socket for its panels.
	/// </summary>
	public class BksModuleTests
	{
		[Fact]
		public void ModuleKeepsTheNewestEventOfEachKind() {
			var module = new BksModule(ScriptTests.CreateDemoSocket(), "Demo #1");
			var socket = module.Socket;
			socket.ReadParameter(BksParameterCode.set_pos);
			socket.WriteParameter(BksParameterCode.set_pos, 10.0);
			socket.ReadParameter(BksParameterCode.max_pos);
			socket.ReadStatus();
			var status = socket.ReadStatus();
			// The demo module's user is OPERATOR: min_pos needs USER to be written, dbg_msg_req SERVICE to be read.
			Assert.Throws<ErrorInfo>(() => socket.WriteParameter(BksParameterCode.min_pos, 5.0));
			Assert.Throws<ErrorInfo>(() => socket.ReadParameter(BksParameterCode.dbg_msg_req));

			var events = module.TakeEvents();
			Assert.Equal(4, events.Length);
			var written = Assert.IsType<BksSocket.ParameterWrittenEvent>(events[0]).Parameter;
			Assert.Equal((BksParameterCode.set_pos, 10.0), (written.Descriptor.Code, written.GetValue()));
			Assert.Equal(BksParameterCode.max_pos, Assert.IsType<BksSocket.ParameterReadEvent>(events[1]).Parameter.Descriptor.Code);
			Assert.Same(status, Assert.IsType<BksSocket.StatusReadEvent>(events[2]).Status);
			Assert.Equal(BksUserLevel.USER, Assert.IsType<BksSocket.UserWarningEvent>(events[3]).Required);
			Assert.Empty(module.TakeEvents());
		}
	}
}
