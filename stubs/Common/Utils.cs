// Stands in for the maker's Common library (replacement written for this project): general helpers.
namespace Selvinex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;


	/// <summary>
	/// Resources, application caption, exception texts, typed expressions and ranges.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Opens every manifest resource of the assembly whose name ends with extension
		/// (e.g. ".dbc"), ignoring case.
		/// </summary>
		public static Stream[] FindResources(Assembly assembly, string extension) {
			return assembly.GetManifestResourceNames()
				.Where(i => i.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				.OrderBy(i => i, StringComparer.Ordinal)
				.Select(i => assembly.GetManifestResourceStream(i))
				.ToArray();
		}

		/// <summary>
		/// Product (or title) and version of the application, e.g. "Melbevex 1.0.0".
		/// </summary>
		public static string GetAppCaption() {
			var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
			var name = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product
				?? assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title
				?? assembly.GetName().Name;
			var version = assembly.GetName().Version;
			return version == null ? name : $"{name} {version.ToString(3)}";
		}

		/// <summary>
		/// The messages of the exception and its inner exceptions, one a line.
		/// </summary>
		public static string GetExceptionMessages(Exception exception) {
			var lines = new List<string>();
			for (var e = exception; e != null; e = e.InnerException) {
				lines.Add(e.Message);
				if (e is ErrorInfo error) {
					lines.AddRange(error.Notices);
				}
			}
			return string.Join(Environment.NewLine, lines);
		}

		/// <summary>
		/// The settings key of the application under the current user.
		/// </summary>
		public static string GetSelvinexRegistry() {
			var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
			return @"Software\Selvinex\" + assembly.GetName().Name;
		}

		/// <summary>
		/// Computes a typed expression of numbers, + - * / and parentheses, e.g. "2*(3+4)/7";
		/// the decimal separator may be a point or a comma. Invalid text throws FormatException.
		/// </summary>
		public static double ComputeExpression(string text) {
			var position = 0;
			var result = ParseSum(text, ref position);
			SkipSpaces(text, ref position);
			if (position < text.Length) {
				throw new FormatException(text);
			}
			return result;
		}

		private static double ParseSum(string text, ref int position) {
			var result = ParseProduct(text, ref position);
			while (true) {
				SkipSpaces(text, ref position);
				if (position < text.Length && text[position] == '+') {
					position++;
					result += ParseProduct(text, ref position);
				}
				else if (position < text.Length && text[position] == '-') {
					position++;
					result -= ParseProduct(text, ref position);
				}
				else {
					return result;
				}
			}
		}

		private static double ParseProduct(string text, ref int position) {
			var result = ParseFactor(text, ref position);
			while (true) {
				SkipSpaces(text, ref position);
				if (position < text.Length && text[position] == '*') {
					position++;
					result *= ParseFactor(text, ref position);
				}
				else if (position < text.Length && text[position] == '/') {
					position++;
					result /= ParseFactor(text, ref position);
				}
				else {
					return result;
				}
			}
		}

		private static double ParseFactor(string text, ref int position) {
			SkipSpaces(text, ref position);
			if (position < text.Length && (text[position] == '-' || text[position] == '+')) {
				var sign = text[position++] == '-' ? -1 : 1;
				return sign * ParseFactor(text, ref position);
			}
			if (position < text.Length && text[position] == '(') {
				position++;
				var result = ParseSum(text, ref position);
				SkipSpaces(text, ref position);
				if (position >= text.Length || text[position] != ')') {
					throw new FormatException(text);
				}
				position++;
				return result;
			}
			var start = position;
			while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.' || text[position] == ',')) {
				position++;
			}
			return double.Parse(text.Substring(start, position - start).Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
		}

		private static void SkipSpaces(string text, ref int position) {
			while (position < text.Length && char.IsWhiteSpace(text[position])) {
				position++;
			}
		}

		/// <summary>
		/// The value, raised to min or lowered to max when it lies outside.
		/// </summary>
		public static T AdjustToRange<T>(T value, T min, T max) where T : IComparable<T> {
			return value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
		}

		/// <summary>
		/// True when min &lt;= value &lt;= max; also called as value.IsInRange(min, max).
		/// </summary>
		public static bool IsInRange<T>(this T value, T min, T max) where T : IComparable<T> {
			return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
		}

		public static double RoundDouble(double value, int digits) {
			return Math.Round(value, digits, MidpointRounding.AwayFromZero);
		}
	}
}
