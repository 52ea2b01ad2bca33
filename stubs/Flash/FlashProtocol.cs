// Stands in for the maker's Flash library and the module's boot loader (replacement written for this project): the loader is
// part of the device, so it is simulated here with a flash memory per port, which hands the build programmed whole to the
// simulated module behind the same port.
namespace Selvinex.Flash
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using Selvinex.IO;


	/// <summary>
	/// What a boot loader answered: whether an answer came, whether the request was taken, and
	/// whether the flash operation succeeded.
	/// </summary>
	[Flags]
	public enum FlashProtocolCommandResult
	{
		None = 0x00,
		FeedbackReceipt = 0x01,
		RequestSuccess = 0x02,
		FlashSuccess = 0x04,
		HeaderFailure = 0x08,
	}


	/// <summary>
	/// The commands of a module's boot loader. This stand-in answers them from a simulated
	/// flash memory that belongs to the port (so it outlasts one flash run): it starts erased,
	/// and when the loader is left after an erase and a programming without failure, and the
	/// memory then holds a build block, its version waits for the simulated module behind the
	/// port to restart with it (TryTakeProgrammed).
	/// </summary>
	public abstract class FlashProtocol
	{
		/// <summary>
		/// The processor of the simulated module.
		/// </summary>
		private const ushort PROCESSOR_TYPE = 0x0069;

		private class Memory
		{
			public readonly TiProcessor Processor = new TiProcessor(PROCESSOR_TYPE);
			public readonly byte[] Bytes;
			public bool Erased;
			public bool Failed;
			/// <summary>
			/// The version of the build programmed whole, until the module takes it.
			/// </summary>
			public string Programmed;

			public Memory() {
				this.Bytes = new byte[this.Processor.GetFlashSize()];
				Array.Fill<byte>(this.Bytes, 0xFF);
			}
		}

		private static readonly ConditionalWeakTable<CommunicationPort, Memory> memories = new ConditionalWeakTable<CommunicationPort, Memory>();

		private const FlashProtocolCommandResult ANSWERED = FlashProtocolCommandResult.FeedbackReceipt;
		private const FlashProtocolCommandResult TAKEN = ANSWERED | FlashProtocolCommandResult.RequestSuccess;
		private const FlashProtocolCommandResult DONE = TAKEN | FlashProtocolCommandResult.FlashSuccess;

		private readonly Memory memory;

		protected FlashProtocol(CommunicationPort port) {
			this.memory = memories.GetValue(port, i => new Memory());
		}

		/// <summary>
		/// The branch id is the processor type (TiProcessor); the cpu id is its silicon revision.
		/// </summary>
		public FlashProtocolCommandResult GetCpuType(out ushort branchId, out ushort cpuId) {
			branchId = this.memory.Processor.Type;
			cpuId = 1;
			return TAKEN;
		}

		/// <summary>
		/// The address of the build block in flash, or the start of flash when there is none.
		/// </summary>
		public FlashProtocolCommandResult GetBuildAddress(out uint address) {
			address = FirmwareBuildInfo.Find(this.memory.Bytes, 0, this.memory.Bytes.Length, out FirmwareBuildInfo info) ? (uint)info.Position : 0;
			return TAKEN;
		}

		/// <summary>
		/// Reads a number of 16-bit words from the address on.
		/// </summary>
		public FlashProtocolCommandResult GetMemory(uint address, ushort words, out byte[] memory) {
			memory = null;

			if (!this.InFlash(address, words * sizeof(ushort)))
				return ANSWERED;

			memory = this.memory.Bytes.AsSpan((int)address, words * sizeof(ushort)).ToArray();
			return TAKEN;
		}

		/// <summary>
		/// Erases the sectors whose bits are set in the mask (bit 0 is the first sector).
		/// </summary>
		public FlashProtocolCommandResult Erase(uint mask) {
			int sectors = this.memory.Processor.GetNumberOfSectors();
			int size = this.memory.Bytes.Length / sectors;

			if (mask == 0 || (sectors < 32 && (mask >> sectors) != 0))
				return ANSWERED;

			for (int i = 0; i < sectors; i++)
				if ((mask & (1U << i)) != 0)
					Array.Fill<byte>(this.memory.Bytes, 0xFF, i * size, size);

			this.memory.Erased = true;
			this.memory.Failed = false;
			return DONE;
		}

		/// <summary>
		/// Writes length bytes of data from offset on to the address, which must lie in flash and
		/// be erased. size is the number of words a request carries; the stand-in writes the whole
		/// run at once and leaves it as it is.
		/// </summary>
		public FlashProtocolCommandResult Program(uint address, byte[] data, int offset, int length, ref ushort size) {
			if (!this.InFlash(address, length)) {
				this.memory.Failed = true;
				return ANSWERED;
			}

			Span<byte> target = this.memory.Bytes.AsSpan((int)address, length);

			if (target.IndexOfAnyExcept((byte)0xFF) >= 0) {
				this.memory.Failed = true;
				return TAKEN;
			}

			data.AsSpan(offset, length).CopyTo(target);
			return DONE;
		}

		/// <summary>
		/// Leaves the loader, which restarts the module: the reply is no loader answer, so it
		/// comes back with HeaderFailure. A build programmed whole goes to the module.
		/// </summary>
		public FlashProtocolCommandResult Abort() {
			if (this.memory.Erased && !this.memory.Failed && FirmwareBuildInfo.Find(this.memory.Bytes, 0, this.memory.Bytes.Length, out FirmwareBuildInfo info))
				this.memory.Programmed = info.VersionString;

			this.memory.Erased = false;
			return ANSWERED | FlashProtocolCommandResult.HeaderFailure;
		}

		/// <summary>
		/// True once after a build was programmed whole behind the port, with its version.
		/// </summary>
		internal static bool TryTakeProgrammed(CommunicationPort port, out string version) {
			version = memories.TryGetValue(port, out Memory memory) ? Interlocked.Exchange(ref memory.Programmed, null) : null;
			return version != null;
		}

		private bool InFlash(uint address, int length) {
			return length >= 0 && address <= this.memory.Bytes.Length && length <= this.memory.Bytes.Length - address;
		}
	}


	/// <summary>
	/// The boot loader reached over CAN, with the identifiers of its requests and of its answers.
	/// </summary>
	public class CanFlash : FlashProtocol
	{
		public CanFlash(CanPort port, int requestIdentifier, int answerIdentifier) : base(port) {
		}
	}


	/// <summary>
	/// The boot loader reached over a byte stream (the Modbus RTU line of a module alone on it).
	/// </summary>
	public class FlowFlash : FlashProtocol
	{
		public FlowFlash(FlowPort port) : base(port) {
		}
	}
}
