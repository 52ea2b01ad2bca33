// Stands in for the maker's BKS library (replacement written for this project): the CAN messages and signals of a DBC
// file, read by a parser of the DBC text format (BO_, SG_, VAL_ and SIG_VALTYPE_ lines; other lines are skipped).
namespace Selvinex.BKS
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;


	/// <summary>
	/// How the bits of a signal are read.
	/// </summary>
	public enum DbcSignalDataType
	{
		Integer,
		Float,
		Double,
	}


	/// <summary>
	/// A CAN message of a DBC file (a BO_ line) with its signals as Values.
	/// </summary>
	public class DbcSignal
	{
		private static readonly Regex MESSAGE = new Regex(@"^BO_\s+(\d+)\s+(\w+)\s*:\s*(\d+)\s+(\w+)");
		private static readonly Regex SIGNAL = new Regex(@"^SG_\s+(\w+)\s*(?:\w+\s*)?:\s*(\d+)\|(\d+)@([01])([+-])\s*\(\s*([^,\s]+)\s*,\s*([^)\s]+)\s*\)\s*\[\s*([^|\s]+)\s*\|\s*([^\]\s]+)\s*\]\s*""([^""]*)""");
		private static readonly Regex VALUES = new Regex(@"^VAL_\s+(\d+)\s+(\w+)((?:\s+-?\d+\s+""[^""]*"")*)\s*;");
		private static readonly Regex VALUE = new Regex(@"(-?\d+)\s+""([^""]*)""");
		private static readonly Regex VALUE_TYPE = new Regex(@"^SIG_VALTYPE_\s+(\d+)\s+(\w+)\s*:?\s*([012])\s*;");

		/// <summary>
		/// The CAN identifier (without the extended-frame bit of the file).
		/// </summary>
		public uint Identifier { get; private set; }
		public string Name { get; private set; }
		/// <summary>
		/// The data length in bytes.
		/// </summary>
		public byte Dlc { get; private set; }
		/// <summary>
		/// The node that sends the message.
		/// </summary>
		public string Sender { get; private set; }
		public DbcSignalValue[] Values { get; internal set; }

		private DbcSignal(uint identifier, string name, byte dlc, string sender) {
			this.Identifier = identifier;
			this.Name = name;
			this.Dlc = dlc;
			this.Sender = sender;
			this.Values = new DbcSignalValue[0];
		}

		/// <summary>
		/// Reads the messages of a DBC file.
		/// </summary>
		public static DbcSignal[] Load(string path) {
			using (var stream = File.OpenRead(path))
				return Load(stream);
		}

		/// <summary>
		/// Reads the messages of a DBC text in a stream; a BO_, SG_ or SIG_VALTYPE_ line that does not parse throws.
		/// </summary>
		public static DbcSignal[] Load(Stream stream) {
			var messages = new List<DbcSignal>();
			var signals = new Dictionary<DbcSignal, List<DbcSignalValue>>();
			DbcSignal current = null;
			using (var reader = new StreamReader(stream, Encoding.Latin1, true, 1024, true)) {
				int number = 0;
				for (var line = reader.ReadLine(); line != null; line = reader.ReadLine()) {
					number++;
					var text = line.Trim();
					Match match;
					if (text.StartsWith("BO_ ", StringComparison.Ordinal)) {
						match = Expect(MESSAGE, text, number);
						var identifier = uint.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) & 0x7FFFFFFFu;
						current = new DbcSignal(identifier, match.Groups[2].Value, byte.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture), match.Groups[4].Value);
						messages.Add(current);
						signals[current] = new List<DbcSignalValue>();
					}
					else if (text.StartsWith("SG_ ", StringComparison.Ordinal)) {
						if (current == null)
							throw new InvalidDataException(string.Format("Line {0} of the DBC file has a signal outside a message", number));
						match = Expect(SIGNAL, text, number);
						signals[current].Add(new DbcSignalValue(current, match.Groups[1].Value,
							byte.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture), byte.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture),
							match.Groups[5].Value == "-"));
					}
					else if (text.StartsWith("VAL_ ", StringComparison.Ordinal)) {
						// Value names of an environment variable (no message identifier) are skipped.
						match = VALUES.Match(text);
						var value = match.Success ? Find(signals, match.Groups[1].Value, match.Groups[2].Value) : null;
						if (value != null)
							value.Keys = VALUE.Matches(match.Groups[3].Value).Cast<Match>()
								.Select(i => new KeyValuePair<int, string>(int.Parse(i.Groups[1].Value, CultureInfo.InvariantCulture), i.Groups[2].Value))
								.OrderBy(i => i.Key).ToArray();
					}
					else if (text.StartsWith("SIG_VALTYPE_ ", StringComparison.Ordinal)) {
						match = Expect(VALUE_TYPE, text, number);
						var value = Find(signals, match.Groups[1].Value, match.Groups[2].Value);
						if (value != null)
							value.Type = match.Groups[3].Value == "1" ? DbcSignalDataType.Float : match.Groups[3].Value == "2" ? DbcSignalDataType.Double : DbcSignalDataType.Integer;
					}
				}
			}
			messages.ForEach(i => i.Values = signals[i].ToArray());
			return messages.ToArray();
		}

		private static Match Expect(Regex regex, string text, int number) {
			var match = regex.Match(text);
			if (!match.Success)
				throw new InvalidDataException(string.Format("Line {0} of the DBC file is not valid: {1}", number, text));
			return match;
		}

		private static DbcSignalValue Find(Dictionary<DbcSignal, List<DbcSignalValue>> signals, string identifier, string name) {
			var id = uint.Parse(identifier, CultureInfo.InvariantCulture) & 0x7FFFFFFFu;
			return signals.Where(i => i.Key.Identifier == id).SelectMany(i => i.Value).FirstOrDefault(i => i.Name == name);
		}

		public override string ToString() {
			return string.Format("0x{0:X3} {1}", this.Identifier, this.Name);
		}
	}


	/// <summary>
	/// A signal of a CAN message (an SG_ line): its bits, sign, data type and value names.
	/// </summary>
	public class DbcSignalValue
	{
		public DbcSignal Signal { get; private set; }
		public string Name { get; private set; }
		/// <summary>
		/// The start bit as the file gives it.
		/// </summary>
		public byte Start { get; private set; }
		/// <summary>
		/// The number of bits.
		/// </summary>
		public byte Size { get; private set; }
		/// <summary>
		/// Whether the value is signed (-).
		/// </summary>
		public bool Sign { get; private set; }
		public DbcSignalDataType Type { get; internal set; }
		/// <summary>
		/// The named values (VAL_), by value.
		/// </summary>
		public KeyValuePair<int, string>[] Keys { get; internal set; }

		internal DbcSignalValue(DbcSignal signal, string name, byte start, byte size, bool sign) {
			this.Signal = signal;
			this.Name = name;
			this.Start = start;
			this.Size = size;
			this.Sign = sign;
			this.Type = DbcSignalDataType.Integer;
			this.Keys = new KeyValuePair<int, string>[0];
		}

		public override string ToString() {
			return this.Name;
		}
	}
}
