// Stands in for the maker's BKS library (replacement written for this project): a module parameter, its data and value,
// and the .prmx configuration file (a plain text of "key=value" lines, see SaveRawData).
namespace Selvinex.BKS
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;
	using Selvinex.Common;
	using Selvinex.IO;


	/// <summary>
	/// A parameter of a module: its descriptor and its data as the module holds it, numbers in Intel (little-endian) or
	/// Motorola (big-endian) byte order. Data is null until a value is read or set.
	/// </summary>
	public class AdiParameter
	{
		private const string KEY_INTEL_FORMAT = "IntelFormat";
		private const string KEY_FIRST_BYTE_LENGTH = "FirstByteLength";
		private const string SEPARATOR = "; ";

		private byte[] snapshot;

		public AdiParameterDescriptor Descriptor { get; private set; }
		public byte[] Data { get; set; }
		/// <summary>
		/// Whether numbers are little-endian; otherwise they are big-endian and strings come in swapped byte pairs.
		/// </summary>
		public bool IntelFormat { get; private set; }
		/// <summary>
		/// Whether the module's raw data start with a byte giving their length (kept in the .prmx header).
		/// </summary>
		public bool FirstByteLength { get; private set; }

		public AdiParameter(AdiParameterDescriptor descriptor, bool intelFormat = true, bool firstByteLength = false) {
			this.Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
			this.IntelFormat = intelFormat;
			this.FirstByteLength = firstByteLength;
		}

		/// <summary>
		/// Whether Data has exactly the length that the descriptor gives.
		/// </summary>
		public bool HasValidData => this.Data != null && this.Data.Length == this.Descriptor.Length;

		/// <summary>
		/// Whether the parameter holds one element with one value.
		/// </summary>
		public bool HasSingleValue => this.Descriptor.Elements.Length == 1 && this.Descriptor.Elements[0].Quantity == 1;

		/// <summary>
		/// The value text followed by the unit; data of a wrong length show as hex, no data as an empty text.
		/// </summary>
		public string TextWithUnit {
			get {
				if (this.Data == null)
					return string.Empty;
				if (!this.HasValidData)
					return BitConverter.ToString(this.Data);
				var units = this.GetUnits();
				return units.Length == 0 ? this.GetText() : this.GetText() + " " + units;
			}
		}

		public string GetUnits() {
			return this.Descriptor.Elements.Length > 0 ? this.Descriptor.Elements[0].Unit : string.Empty;
		}

		#region values

		/// <summary>
		/// The first value of the first element.
		/// </summary>
		public double GetValue() {
			return this.GetValue(0, 0);
		}

		/// <summary>
		/// The value at index of the element.
		/// </summary>
		public double GetValue(int element, int index) {
			if (!this.HasValidData)
				throw new InvalidOperationException(string.Format("Parameter {0} has no valid data", this.Descriptor));
			var item = this.Descriptor.Elements[element];
			if (!item.IsNumeric)
				throw new InvalidOperationException(string.Format("Parameter {0} is not numeric", this.Descriptor));
			if (index < 0 || index >= item.Quantity)
				throw new ArgumentOutOfRangeException(nameof(index));
			var bytes = this.ReadBytes(this.OffsetOf(element) + index * item.Size, item.Size);
			switch (item.Type) {
				case JsonSocketDataType.UINT16: return BitConverter.ToUInt16(bytes, 0);
				case JsonSocketDataType.INT16: return BitConverter.ToInt16(bytes, 0);
				case JsonSocketDataType.UINT32: return BitConverter.ToUInt32(bytes, 0);
				case JsonSocketDataType.INT32: return BitConverter.ToInt32(bytes, 0);
				case JsonSocketDataType.FLOAT: return BitConverter.ToSingle(bytes, 0);
				default: return bytes[0];
			}
		}

		/// <summary>
		/// Sets the first value of the first element; without data the others become 0. A value outside the element's
		/// range is kept (GetValidity tells), one that its data type cannot hold throws.
		/// </summary>
		public void SetValue(double value) {
			this.SetValue(0, 0, value);
		}

		/// <summary>
		/// Sets the value at index of the element.
		/// </summary>
		public void SetValue(int element, int index, double value) {
			var item = this.Descriptor.Elements[element];
			if (!item.IsNumeric)
				throw new InvalidOperationException(string.Format("Parameter {0} is not numeric", this.Descriptor));
			if (index < 0 || index >= item.Quantity)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (!this.HasValidData)
				this.Data = new byte[this.Descriptor.Length];
			byte[] bytes;
			checked {
				switch (item.Type) {
					case JsonSocketDataType.UINT16: bytes = BitConverter.GetBytes((ushort)Math.Round(value)); break;
					case JsonSocketDataType.INT16: bytes = BitConverter.GetBytes((short)Math.Round(value)); break;
					case JsonSocketDataType.UINT32: bytes = BitConverter.GetBytes((uint)Math.Round(value)); break;
					case JsonSocketDataType.INT32: bytes = BitConverter.GetBytes((int)Math.Round(value)); break;
					case JsonSocketDataType.FLOAT: bytes = BitConverter.GetBytes((float)value); break;
					default: bytes = new[] { (byte)Math.Round(value) }; break;
				}
			}
			this.WriteBytes(this.OffsetOf(element) + index * item.Size, bytes);
		}

		/// <summary>
		/// Valid when every value lies in its element's range (an enumeration value must be one of its names), OutOfRange
		/// when one does not, Invalid without valid data.
		/// </summary>
		public AdiParameterValidity GetValidity() {
			if (!this.HasValidData)
				return AdiParameterValidity.Invalid;
			for (int element = 0; element < this.Descriptor.Elements.Length; element++) {
				var item = this.Descriptor.Elements[element];
				if (!item.IsNumeric)
					continue;
				for (int index = 0; index < item.Quantity; index++) {
					var value = this.GetValue(element, index);
					if (item.Type == JsonSocketDataType.ENUM ? !Array.Exists(item.Enumeration, i => i.Value == value) : value < item.Minimum || value > item.Maximum)
						return AdiParameterValidity.OutOfRange;
				}
			}
			return AdiParameterValidity.Valid;
		}

		#endregion values

		#region text

		/// <summary>
		/// The values as text in the current culture, separated by "; ": an enumeration value by its name, a string up to
		/// its first zero byte, plain bytes as hex.
		/// </summary>
		public string GetText() {
			if (!this.HasValidData)
				throw new InvalidOperationException(string.Format("Parameter {0} has no valid data", this.Descriptor));
			var texts = new List<string>();
			for (int element = 0; element < this.Descriptor.Elements.Length; element++) {
				var item = this.Descriptor.Elements[element];
				var offset = this.OffsetOf(element);
				switch (item.Type) {
					case JsonSocketDataType.STRING:
						texts.Add(Strings.FromNullTerminated(this.ReadBytes(offset, item.Length)));
						break;
					case JsonSocketDataType.BYTES:
					case JsonSocketDataType.INVALID:
						texts.Add(BitConverter.ToString(this.Data, offset, item.Length));
						break;
					default:
						for (int index = 0; index < item.Quantity; index++)
							texts.Add(FormatValue(item, this.GetValue(element, index)));
						break;
				}
			}
			return string.Join(SEPARATOR, texts);
		}

		/// <summary>
		/// Sets the data from a text as GetText gives it (numbers in the current culture, an enumeration value by name or
		/// number, a boolean as True/False or 1/0, bytes as hex). Throws, leaving the data as they were, when the text does
		/// not fit the parameter or a value lies outside its range.
		/// </summary>
		public void SetText(string text) {
			text = text ?? string.Empty;
			var elements = this.Descriptor.Elements;
			var data = new byte[this.Descriptor.Length];
			var work = new AdiParameter(this.Descriptor, this.IntelFormat, this.FirstByteLength) { Data = data };
			if (elements.Length == 1 && elements[0].Type == JsonSocketDataType.STRING) {
				var bytes = Bytes.FromString(text);
				if (bytes.Length > data.Length)
					throw new ArgumentException(string.Format("The text is longer than {0} characters", data.Length));
				work.WriteBytes(0, bytes.Concat(new byte[data.Length - bytes.Length]).ToArray());
			}
			else if (elements.Length == 1 && !elements[0].IsNumeric) {
				var hex = new string(text.Where(Uri.IsHexDigit).ToArray());
				if (hex.Length != text.Count(i => !char.IsWhiteSpace(i) && i != '-') || hex.Length % 2 != 0 || hex.Length / 2 > data.Length)
					throw new FormatException("The text is no sequence of hex bytes that fits the parameter");
				Convert.FromHexString(hex).CopyTo(data, 0);
			}
			else {
				var parts = text.Split(';').Select(i => i.Trim()).ToArray();
				if (parts.Length != elements.Sum(i => i.Quantity))
					throw new FormatException(string.Format("{0} values are expected", elements.Sum(i => i.Quantity)));
				int part = 0;
				for (int element = 0; element < elements.Length; element++)
					for (int index = 0; index < elements[element].Quantity; index++)
						work.SetValue(element, index, ParseValue(elements[element], parts[part++]));
				if (work.GetValidity() != AdiParameterValidity.Valid)
					throw new ArgumentOutOfRangeException(nameof(text), text, "A value is outside the range of the parameter");
			}
			this.Data = data;
		}

		private static string FormatValue(AdiParameterDescriptor.Element item, double value) {
			switch (item.Type) {
				case JsonSocketDataType.BOOL:
					return (value != 0).ToString();
				case JsonSocketDataType.ENUM:
					var named = Array.Find(item.Enumeration, i => i.Value == value);
					return named != null ? named.Name : value.ToString(CultureInfo.CurrentCulture);
				case JsonSocketDataType.FLOAT:
					return ((float)value).ToString(CultureInfo.CurrentCulture);
				default:
					return value.ToString(CultureInfo.CurrentCulture);
			}
		}

		private static double ParseValue(AdiParameterDescriptor.Element item, string text) {
			if (item.Type == JsonSocketDataType.BOOL && bool.TryParse(text, out bool flag))
				return flag ? 1 : 0;
			if (item.Type == JsonSocketDataType.ENUM) {
				var named = Array.Find(item.Enumeration, i => string.Equals(i.Name, text, StringComparison.OrdinalIgnoreCase));
				if (named != null)
					return named.Value;
			}
			return double.Parse(text, NumberStyles.Float, CultureInfo.CurrentCulture);
		}

		#endregion text

		#region snapshot

		public AdiParameter Clone() {
			return new AdiParameter(this.Descriptor, this.IntelFormat, this.FirstByteLength) {
				Data = (byte[])this.Data?.Clone(),
				snapshot = (byte[])this.snapshot?.Clone(),
			};
		}

		/// <summary>
		/// Keeps a copy of the data, e.g. as last read from the module.
		/// </summary>
		public void CopyDataToSnapshot() {
			this.snapshot = (byte[])this.Data?.Clone();
		}

		/// <summary>
		/// Puts back the data kept by CopyDataToSnapshot.
		/// </summary>
		public void CopyDataFromSnapshot() {
			this.Data = (byte[])this.snapshot?.Clone();
		}

		/// <summary>
		/// Whether the data equal those kept by CopyDataToSnapshot.
		/// </summary>
		public bool IsSnapshotAlike => this.Data == null ? this.snapshot == null : this.snapshot != null && this.Data.SequenceEqual(this.snapshot);

		#endregion snapshot

		#region raw data

		/// <summary>
		/// Whether the parameter matters for a module with that fieldbus: one flagged FIELDBUS only with a known fieldbus.
		/// </summary>
		public bool IsRelevantForFieldbus(BksFieldbusType fieldbus) {
			return !this.Descriptor.Flags.HasFlag(AdiParameterFlags.FIELDBUS) || fieldbus != BksFieldbusType.Unknown;
		}

		/// <summary>
		/// Takes data as read from a .prmx file whose numbers are in Intel format or not (null: as this parameter), turning
		/// them into this parameter's byte order.
		/// </summary>
		public void ImportRawData(byte[] data, bool? intelFormat) {
			var imported = (byte[])data?.Clone();
			if (imported != null && intelFormat.HasValue && intelFormat.Value != this.IntelFormat && imported.Length == this.Descriptor.Length) {
				var offset = 0;
				foreach (var item in this.Descriptor.Elements) {
					if (item.Type == JsonSocketDataType.STRING)
						Bytes.SwapPairs(Bytes.Extract(imported, offset, item.Length)).CopyTo(imported, offset);
					else if (item.IsNumeric)
						for (int index = 0; index < item.Quantity; index++)
							Array.Reverse(imported, offset + index * item.Size, item.Size);
					offset += item.Length;
				}
			}
			this.Data = imported;
		}

		/// <summary>
		/// Writes a .prmx file: the header lines "IntelFormat=True|False" and "FirstByteLength=True|False", then one line
		/// "0x0312=0000A042" per parameter with data (code as hex, data as hex; with FirstByteLength the data start with
		/// their length).
		/// </summary>
		public static void SaveRawData(string path, bool intelFormat, bool firstByteLength, IEnumerable<AdiParameter> parameters) {
			var lines = new List<string> {
				"# Module configuration",
				KEY_INTEL_FORMAT + "=" + intelFormat,
				KEY_FIRST_BYTE_LENGTH + "=" + firstByteLength,
			};
			foreach (var parameter in parameters.Where(i => i.Data != null)) {
				var data = firstByteLength ? new[] { checked((byte)parameter.Data.Length) }.Concat(parameter.Data).ToArray() : parameter.Data;
				lines.Add(parameter.Descriptor.CodeAsHex + "=" + Convert.ToHexString(data));
			}
			File.WriteAllLines(path, lines);
		}

		/// <summary>
		/// Reads a .prmx file that SaveRawData wrote: the data by code, and the byte order and length byte that the header
		/// gives (null when it does not).
		/// </summary>
		public static Dictionary<BksParameterCode, byte[]> LoadRawData(string path, out bool? intelFormat, out bool? firstByteLength) {
			using (var stream = File.OpenRead(path))
				return LoadRawData(stream, out intelFormat, out firstByteLength);
		}

		/// <summary>
		/// Reads a .prmx file from a stream, as LoadRawData(path, ...).
		/// </summary>
		public static Dictionary<BksParameterCode, byte[]> LoadRawData(Stream stream, out bool? intelFormat, out bool? firstByteLength) {
			intelFormat = firstByteLength = null;
			var result = new Dictionary<BksParameterCode, byte[]>();
			var lines = new List<string>();
			using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
				for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
					lines.Add(line);
			for (int number = 1; number <= lines.Count; number++) {
				var line = lines[number - 1].Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				var separator = line.IndexOf('=');
				var key = separator > 0 ? line.Substring(0, separator).Trim() : string.Empty;
				var value = separator > 0 ? line.Substring(separator + 1).Trim() : string.Empty;
				try {
					if (key.Equals(KEY_INTEL_FORMAT, StringComparison.OrdinalIgnoreCase))
						intelFormat = bool.Parse(value);
					else if (key.Equals(KEY_FIRST_BYTE_LENGTH, StringComparison.OrdinalIgnoreCase))
						firstByteLength = bool.Parse(value);
					else if (key.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
						result[(BksParameterCode)ushort.Parse(key.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)] = Convert.FromHexString(value);
					else
						throw new FormatException("No header key and no parameter code");
				}
				catch (FormatException ex) {
					throw new InvalidDataException(string.Format("Line {0} of the configuration file is not valid: {1}", number, line), ex);
				}
			}
			if (firstByteLength == true) {
				foreach (var code in result.Keys.ToList()) {
					var data = result[code];
					if (data.Length == 0 || data[0] != data.Length - 1)
						throw new InvalidDataException(string.Format("The length byte of parameter 0x{0:X4} does not fit its data", (ushort)code));
					result[code] = data.Skip(1).ToArray();
				}
			}
			return result;
		}

		#endregion raw data

		#region bytes

		private int OffsetOf(int element) {
			return this.Descriptor.Elements.Take(element).Sum(i => i.Length);
		}

		/// <summary>
		/// The bytes at offset, turned little-endian (a string: read in order).
		/// </summary>
		private byte[] ReadBytes(int offset, int count) {
			return this.Turn(Bytes.Extract(this.Data, offset, count), offset);
		}

		/// <summary>
		/// Writes little-endian bytes (a string: in order) at offset in the parameter's byte order.
		/// </summary>
		private void WriteBytes(int offset, byte[] bytes) {
			this.Turn(bytes, offset).CopyTo(this.Data, offset);
		}

		/// <summary>
		/// The bytes of one value (or of a whole string) at offset, turned between little-endian and the parameter's
		/// byte order; the turn is its own inverse.
		/// </summary>
		private byte[] Turn(byte[] bytes, int offset) {
			if (this.IntelFormat)
				return bytes;
			var element = 0;
			for (var start = 0; start + this.Descriptor.Elements[element].Length <= offset; element++)
				start += this.Descriptor.Elements[element].Length;
			return this.Descriptor.Elements[element].Type == JsonSocketDataType.STRING ? Bytes.SwapPairs(bytes) : Bytes.Extract(bytes, 0, bytes.Length, true);
		}

		#endregion bytes

		public override string ToString() {
			return this.Descriptor + " = " + this.TextWithUnit;
		}
	}
}
