// Stands in for the maker's Flash library (replacement written for this project): the processor types of the modules' firmware.
namespace Selvinex.Flash
{
	using System;


	/// <summary>
	/// A module processor, known by its type number (the boot loader's branch id and the
	/// firmware's processor type): name, flash size and number of flash sectors.
	/// </summary>
	public class TiProcessor
	{
		// Type, name, flash size in bytes, sectors. The type numbers are this project's own.
		private static readonly (ushort type, string name, int flashSize, int sectors)[] processors = {
			(0x0027, "TMS320F28027", 64 * 1024, 4),
			(0x0035, "TMS320F28035", 128 * 1024, 8),
			(0x0069, "TMS320F28069", 256 * 1024, 8),
		};

		public ushort Type { get; private set; }

		public TiProcessor(ushort type) {
			this.Type = type;
		}

		/// <summary>
		/// Flash size in bytes; 0 for an unknown type.
		/// </summary>
		public int GetFlashSize() {
			return Array.Find(processors, i => i.type == this.Type).flashSize;
		}

		/// <summary>
		/// Number of flash sectors of equal size; 0 for an unknown type.
		/// </summary>
		public int GetNumberOfSectors() {
			return Array.Find(processors, i => i.type == this.Type).sectors;
		}

		public override string ToString() {
			return Array.Find(processors, i => i.type == this.Type).name ?? String.Format("0x{0:X4}", this.Type);
		}
	}
}
