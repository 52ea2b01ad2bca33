namespace Melbevex.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Text;
	using Selvinex.BKS;
	using Selvinex.Common;
	using Selvinex.IO;
	using Xunit;


	/// <summary>
	/// The RTU scan ends once 100 ms pass without traffic, so the searches run while no other test
	/// takes the processor.
	/// </summary>
	[CollectionDefinition(nameof(SearchTests), DisableParallelization = true)]
	public class SearchCollection
	{
	}


	/// <summary>
	/// The module search of each connection, over test devices that stand in for the line or bus.
	/// </summary>
	[Collection(nameof(SearchTests))]
	public class SearchTests
	{
		/// <summary>
		/// A serial line with slaves on it: a valid probe to an answering slave gives its reply on the next receive.
		/// </summary>
		private class RtuLine : RtuModbus
		{
			private readonly Queue<byte[]> replies = new Queue<byte[]>();
			// The first reply on the line has lost its address byte.
			private byte[] stray = { 0x03, 0x02, 0x05, 0x00, 0x12, 0x34 };

			public RtuLine() : base(1, RtuModbusBaudRate.Baud19200) {
			}

			public override void Send(byte[] data) {
				if (data.Length != 8 || RtuSocket.CalculateCrc(data, 0, 6) != BitConverter.ToUInt16(data, 6)) {
					return;
				}
				if (this.stray != null) {
					this.replies.Enqueue(this.stray);
					this.stray = null;
				}
				byte slave = data[0];
				byte[] reply = { slave, 0x03, 0x02, slave, 0x00 };
				ushort crc = RtuSocket.CalculateCrc(reply);
				if (slave == 3 || slave == 200) {
					this.replies.Enqueue(Bytes.Combine(reply, BitConverter.GetBytes(crc)));
				}
				else if (slave == 12) {
					// Slave 12 answers twice in one piece.
					byte[] once = Bytes.Combine(reply, BitConverter.GetBytes(crc));
					this.replies.Enqueue(Bytes.Combine(once, once));
				}
				else if (slave == 77) {
					this.replies.Enqueue(Bytes.Combine(reply, BitConverter.GetBytes((ushort)~crc)));
				}
			}

			public override bool Receive(int max, out byte[] data) {
				data = this.replies.Count > 0 ? this.replies.Dequeue() : null;
				return data != null;
			}
		}

		/// <summary>
		/// A CAN bus whose module sends heartbeats and answers the request 0x207 with the given frame.
		/// </summary>
		private class CanBus : CanPort
		{
			public readonly List<(uint, uint)> Accepted = new List<(uint, uint)>();
			public readonly Queue<CanFrame> Incoming = new Queue<CanFrame>();
			private readonly uint answer;

			public CanBus(uint answer) : base(CommunicationPortInterfaceVendor.PEAK, 0, CanPortBaudRate.KBaud1000) {
				this.answer = answer;
			}

			protected override void OpenPort() {
			}
			protected override void ClosePort() {
			}
			protected override void FlushPort() {
				this.Incoming.Clear();
			}
			protected override void AcceptPort(uint first, uint last) {
				this.Accepted.Add((first, last));
			}
			protected override void SendPort(CanFrame frame) {
				if (frame.Identifier == 0x207) {
					this.Incoming.Enqueue(new CanFrame(this.answer, 8));
				}
			}
			protected override bool ReceivePort(out CanFrame frame) {
				frame = this.Incoming.Count > 0 ? this.Incoming.Dequeue() : new CanFrame(0x414, 8);
				return true;
			}
		}

		/// <summary>
		/// An IO-Link device that tells its product name at index 18.
		/// </summary>
		private class IolinkDevice : IolinkPort
		{
			private readonly string product;

			public IolinkDevice(string product) : base(CommunicationPortInterfaceVendor.TMG, 1) {
				this.product = product;
			}

			protected override void OpenPort() {
			}
			protected override void ClosePort() {
			}
			protected override void FlushPort() {
			}
			protected override byte[] ReadPort(ushort index, byte subindex) {
				return index == 18 && subindex == 0 ? Encoding.Latin1.GetBytes(this.product.PadRight(32, '\0')) : new byte[0];
			}
		}

		/// <summary>
		/// A fieldbus master with the given slaves.
		/// </summary>
		private class Fieldbus : CyclicPort
		{
			private readonly CyclicPortSlave[] slaves;

			public Fieldbus(params CyclicPortSlave[] slaves) : base(CommunicationPortInterfaceType.PROFINET, CommunicationPortInterfaceVendor.Hilscher, 0) {
				this.slaves = slaves;
			}

			public override CyclicPortSlave[] Slaves => this.slaves;

			protected override void OpenPort() {
			}
			protected override void ClosePort() {
			}
			protected override void FlushPort() {
			}
		}

		[Fact]
		public void RtuSearchFindsTheSlavesWithValidRepliesSortedOnceEach() {
			Assert.Equal(new byte[] { 3, 12, 200 }, RtuConnection.FindAvailableSlaves(new RtuLine()));
			// A line that cannot be read fails the search instead of giving no slaves.
			Assert.Throws<InvalidOperationException>(() => RtuConnection.FindAvailableSlaves(new RtuModbus(1, RtuModbusBaudRate.Baud19200)));
		}

		[Fact]
		public void ServiceSearchFindsTheCurrentProtocolAndWarnsOfTheOldOne() {
			var bus = new CanBus(0x440);
			Assert.True(ServiceConnection.TryCreate(bus, out InteractionEngineConnection connection));
			connection.Initialize();
			// The identifiers that the shipped .dbc has the module send, neighbours joined.
			Assert.Equal(new[] { (0x101u, 0x101u), (0x404u, 0x404u), (0x414u, 0x414u), (0x420u, 0x421u), (0x440u, 0x441u), (0x701u, 0x701u) }, bus.Accepted);
			var (modules, warnings) = connection.Search();
			var module = Assert.IsType<BksModuleService>(Assert.Single(modules));
			Assert.Equal(new uint[] { 0x404, 0x414, 0x440, 0x441 }, module.Inputs.Select(i => i.Identifier));
			Assert.Empty(warnings);
			// The module keeps the last frame of each input signal until it is taken; a frame of another length is none.
			bus.Incoming.Enqueue(new CanFrame(0x440, new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 }));
			bus.Incoming.Enqueue(new CanFrame(0x440, new byte[] { 2, 0, 0, 0, 0, 0, 0, 0 }));
			bus.Incoming.Enqueue(new CanFrame(0x441, 4));
			for (int i = 0; i < 3; i++) {
				bus.Receive(out _);
			}
			Assert.Equal(new byte[] { 2, 0, 0, 0, 0, 0, 0, 0 }, Assert.Single(module.TakeSignals()).Data);
			Assert.Empty(module.TakeSignals());

			Assert.True(ServiceConnection.TryCreate(new CanBus(ServiceConnection.FRAME_ID_PARAMETER_INFO), out connection));
			connection.Initialize();
			(modules, warnings) = connection.Search();
			Assert.Empty(modules);
			Assert.Single(warnings);
		}

		[Fact]
		public void IolinkSearchTakesASupportedProductOnly() {
			Assert.True(IolinkConnection.TryCreate(new IolinkDevice("EGK 40-IOL"), out InteractionEngineConnection connection));
			var (modules, warnings) = connection.Search();
			Assert.Equal("IOL", Assert.Single(modules).Identifier);
			Assert.Empty(warnings);

			Assert.True(IolinkConnection.TryCreate(new IolinkDevice("XYZ 12"), out connection));
			(modules, warnings) = connection.Search();
			Assert.Empty(modules);
			Assert.Single(warnings);
		}

		[Fact]
		public void BusSearchTakesTheSlavesOfVendor707With16BytesEachWay() {
			var bus = new Fieldbus(
				new CyclicPortSlave("A", 707, 16, 16),
				new CyclicPortSlave("B", 708, 16, 16),
				new CyclicPortSlave("C", 707, 8, 16),
				new CyclicPortSlave("D", 707, 16, 8),
				new CyclicPortSlave("E", 707, 16, 16));
			Assert.True(BusConnection.TryCreate(bus, out InteractionEngineConnection connection));
			var (modules, warnings) = connection.Search();
			Assert.Equal(new[] { "A", "E" }, modules.Select(i => i.Identifier));
			Assert.All(modules, i => Assert.IsType<BusSocket>(((BksModule)i).Socket));
			Assert.Empty(warnings);
		}

		[Fact]
		public void SingleEthernetSearchAsksTheOneHost() {
			Assert.False(WebConnectionSingle.TryCreate(new GenericEthernet(), out InteractionEngineConnection connection));
			Assert.True(WebConnectionSingle.TryCreate(new SingleEthernetPort(IPAddress.Loopback), out connection));
			var (modules, warnings) = connection.Search();
			var module = Assert.IsType<BksModuleWeb>(Assert.Single(modules));
			Assert.Equal("127.0.0.1", module.ExtendedIdentifier);
			Assert.Empty(warnings);
		}
	}
}
