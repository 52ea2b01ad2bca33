// Stands in for the maker's Common library (replacement written for this project): byte array helpers.
namespace Selvinex.Common
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Text;


	/// <summary>
	/// Joins, cuts, searches and converts byte arrays.
	/// </summary>
	public static class Bytes
	{
		/// <summary>
		/// The arrays one after another; a null array counts as empty.
		/// </summary>
		public static byte[] Combine(params byte[][] arrays) {
			return arrays.SelectMany(i => i ?? new byte[0]).ToArray();
		}

		/// <summary>
		/// Copies count bytes from offset; reverse turns their order around, e.g. to read a
		/// big-endian word on a little-endian host.
		/// </summary>
		public static byte[] Extract(byte[] data, int offset, int count, bool reverse = false) {
			var result = new byte[count];
			Array.Copy(data, offset, result, 0, count);
			if (reverse) {
				Array.Reverse(result);
			}
			return result;
		}

		/// <summary>
		/// Index of the first occurrence of pattern in data, or -1.
		/// </summary>
		public static int Search(byte[] data, byte[] pattern) {
			for (var i = 0; i + pattern.Length <= data.Length; i++) {
				var j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j]) {
					j++;
				}
				if (j == pattern.Length) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The characters of the text as Latin-1 bytes.
		/// </summary>
		public static byte[] FromString(string text) {
			return Encoding.Latin1.GetBytes(text);
		}

		/// <summary>
		/// Reads a hexadecimal number such as "0x0102" into bytes, least significant first, so
		/// "0x0102" gives 02 01 like BitConverter.GetBytes((ushort)0x0102).
		/// </summary>
		public static byte[] Parse(string text) {
			var digits = text.Trim();
			if (digits.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase)) {
				digits = digits.Substring(2);
			}
			if (digits.Length == 0) {
				throw new FormatException();
			}
			if (digits.Length % 2 != 0) {
				digits = "0" + digits;
			}
			var result = new byte[digits.Length / 2];
			for (var i = 0; i < result.Length; i++) {
				result[result.Length - 1 - i] = byte.Parse(digits.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
			}
			return result;
		}

		/// <summary>
		/// Swaps the bytes of each pair (01 02 03 04 gives 02 01 04 03); an odd last byte stays.
		/// </summary>
		public static byte[] SwapPairs(byte[] data) {
			var result = (byte[])data.Clone();
			for (var i = 0; i + 1 < result.Length; i += 2) {
				result[i] = data[i + 1];
				result[i + 1] = data[i];
			}
			return result;
		}
	}
}
