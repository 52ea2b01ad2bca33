// Stands in for the maker's Flash library (replacement written for this project): the build information block inside a firmware image.
namespace Selvinex.Flash
{
	using System;
	using System.Buffers.Binary;
	using System.Text;
	using Selvinex.Common;


	/// <summary>
	/// The build information that a firmware image carries: 232 bytes between two "IBoE"
	/// markers. Layout of the 232 bytes (texts ASCII, padded with NUL; numbers little-endian):
	/// <list type="bullet">
	/// <item>0: software type, 32 bytes</item>
	/// <item>32: version text, 32 bytes</item>
	/// <item>64: supported hardware, 64 bytes</item>
	/// <item>128: compile date, 16 bytes</item>
	/// <item>144: compile time, 16 bytes</item>
	/// <item>160: processor type (see TiProcessor), 2 bytes</item>
	/// <item>162: reserved, 70 bytes</item>
	/// </list>
	/// </summary>
	public class FirmwareBuildInfo
	{
		public const string MARKER = "IBoE";
		public const int SIZE = 232;

		public string SoftwareType { get; private set; }
		public string VersionString { get; private set; }
		public string SupportedHardware { get; private set; }
		public string CompileDate { get; private set; }
		public string CompileTime { get; private set; }
		public ushort ProcessorType { get; private set; }

		/// <summary>
		/// Index of the leading marker in the data that Find searched.
		/// </summary>
		public int Position { get; private set; }

		/// <summary>
		/// Searches data from offset over length bytes for a block framed by both markers.
		/// </summary>
		public static bool Find(byte[] data, int offset, int length, out FirmwareBuildInfo info) {
			byte[] marker = Encoding.ASCII.GetBytes(MARKER);
			int end = Math.Min(data.Length, offset + length) - (marker.Length + SIZE + marker.Length);

			for (int i = offset; i <= end; i++) {
				if (data.AsSpan(i, marker.Length).SequenceEqual(marker) && data.AsSpan(i + marker.Length + SIZE, marker.Length).SequenceEqual(marker)) {
					int block = i + marker.Length;
					info = new FirmwareBuildInfo {
						SoftwareType = Strings.FromNullTerminated(data, block, 32),
						VersionString = Strings.FromNullTerminated(data, block + 32, 32),
						SupportedHardware = Strings.FromNullTerminated(data, block + 64, 64),
						CompileDate = Strings.FromNullTerminated(data, block + 128, 16),
						CompileTime = Strings.FromNullTerminated(data, block + 144, 16),
						ProcessorType = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(block + 160)),
						Position = i,
					};
					return true;
				}
			}
			info = null;
			return false;
		}
	}
}
