// Stands in for the maker's Common library (replacement written for this project): string helpers.
namespace Selvinex.Common
{
	using System;
	using System.Linq;
	using System.Text;


	/// <summary>
	/// Joins values into a space-separated sequence of words and splits such a sequence again.
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// Joins the texts of the items with single spaces; null and blank items are left out.
		/// </summary>
		public static string WordSequence(params object[] items) {
			return string.Join(" ", items.Select(i => i?.ToString()).Where(i => !string.IsNullOrWhiteSpace(i)).Select(i => i.Trim()));
		}

		/// <summary>
		/// Splits at white space; a null text gives no words.
		/// </summary>
		public static string[] GetWords(string text) {
			return text == null ? new string[0] : text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		}

		public static string FromNullTerminated(byte[] data) {
			return FromNullTerminated(data, 0, data.Length);
		}

		/// <summary>
		/// Reads count bytes from offset as Latin-1 text that ends at the first zero byte.
		/// </summary>
		public static string FromNullTerminated(byte[] data, int offset, int count) {
			var end = Array.IndexOf(data, (byte)0, offset, count);
			return Encoding.Latin1.GetString(data, offset, (end < 0 ? offset + count : end) - offset);
		}
	}
}
