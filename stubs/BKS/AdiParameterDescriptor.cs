// Stands in for the maker's BKS library (replacement written for this project): the metadata of module parameters and
// the one table of them that every socket builds its metadata from. Codes, names, units, ranges and defaults are
// invented for this replacement.
namespace Selvinex.BKS
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using Selvinex.Common;
	using Selvinex.IO;


	/// <summary>
	/// What a parameter is: its code, name, group, flags, access levels and the elements of its data.
	/// </summary>
	public class AdiParameterDescriptor
	{
		/// <summary>
		/// One kind of value in a parameter's data, repeated Quantity times (for a string: its length in bytes).
		/// </summary>
		public class Element
		{
			public JsonSocketDataType Type { get; private set; }
			public int Quantity { get; private set; }
			public double Minimum { get; private set; }
			public double Maximum { get; private set; }
			public string Unit { get; private set; }
			public NamedValue<int>[] Enumeration { get; private set; }

			public Element(JsonSocketDataType type, int quantity, double minimum = 0.0, double maximum = 0.0, string unit = "", NamedValue<int>[] enumeration = null) {
				this.Type = type;
				this.Quantity = quantity;
				this.Minimum = minimum;
				this.Maximum = maximum;
				this.Unit = unit ?? string.Empty;
				this.Enumeration = enumeration ?? new NamedValue<int>[0];
			}

			/// <summary>
			/// Whether the values are numbers (an enumeration and a boolean are numbers too).
			/// </summary>
			public bool IsNumeric => this.Type != JsonSocketDataType.STRING && this.Type != JsonSocketDataType.BYTES && this.Type != JsonSocketDataType.INVALID;

			/// <summary>
			/// The bytes of one value.
			/// </summary>
			public int Size {
				get {
					switch (this.Type) {
						case JsonSocketDataType.UINT16:
						case JsonSocketDataType.INT16:
							return 2;
						case JsonSocketDataType.UINT32:
						case JsonSocketDataType.INT32:
						case JsonSocketDataType.FLOAT:
							return 4;
						default:
							return 1;
					}
				}
			}

			/// <summary>
			/// The bytes of all values.
			/// </summary>
			public int Length => this.Size * this.Quantity;

			/// <summary>
			/// An enumeration element whose names and values are those of the enum type T.
			/// </summary>
			public static Element Of<T>() where T : struct, Enum {
				var values = Enum.GetValues(typeof(T)).Cast<T>().Select(i => new NamedValue<int>(Convert.ToInt32(i), i.ToString())).ToArray();
				return new Element(JsonSocketDataType.ENUM, 1, values.Min(i => i.Value), values.Max(i => i.Value), string.Empty, values);
			}
		}

		public BksParameterCode Code { get; private set; }
		public string Name { get; private set; }
		public AdiParameterGroup Group { get; private set; }
		public AdiParameterFlags Flags { get; private set; }
		/// <summary>
		/// The lowest user level that may read the parameter; NO_ACCESS means nobody.
		/// </summary>
		public BksUserLevel Read { get; private set; }
		/// <summary>
		/// The lowest user level that may write the parameter; NO_ACCESS means nobody.
		/// </summary>
		public BksUserLevel Write { get; private set; }
		/// <summary>
		/// The value of a fresh module as AdiParameter.SetText takes it.
		/// </summary>
		public string Default { get; private set; }
		public Element[] Elements { get; private set; }

		/// <summary>
		/// The code as "0x" and four hex digits, e.g. "0x0312".
		/// </summary>
		public string CodeAsHex => string.Format(CultureInfo.InvariantCulture, "0x{0:X4}", (ushort)this.Code);

		/// <summary>
		/// The bytes of a parameter's data.
		/// </summary>
		public int Length => this.Elements.Sum(i => i.Length);

		public AdiParameterDescriptor(BksParameterCode code, AdiParameterGroup group, AdiParameterFlags flags, BksUserLevel read, BksUserLevel write, string @default, params Element[] elements) {
			this.Code = code;
			this.Name = code.ToString();
			this.Group = group;
			this.Flags = flags;
			this.Read = read;
			this.Write = write;
			this.Default = @default;
			this.Elements = elements;
		}

		public override string ToString() {
			return Strings.WordSequence(this.CodeAsHex, this.Name);
		}

		#region table

		private const BksUserLevel OPERATOR = BksUserLevel.OPERATOR;
		private const BksUserLevel USER = BksUserLevel.USER;
		private const BksUserLevel SERVICE = BksUserLevel.SERVICE;
		private const BksUserLevel ROOT = BksUserLevel.ROOT;
		private const BksUserLevel NOBODY = BksUserLevel.NO_ACCESS;

		private static Element Text(int length) => new Element(JsonSocketDataType.STRING, length);
		private static Element Number(JsonSocketDataType type, double minimum, double maximum, string unit = "", int quantity = 1) => new Element(type, quantity, minimum, maximum, unit);

		/// <summary>
		/// Every parameter a module has, in code order.
		/// </summary>
		public static readonly AdiParameterDescriptor[] All = new[] {
			new AdiParameterDescriptor(BksParameterCode.module_type, AdiParameterGroup.Identification, AdiParameterFlags.NONE, OPERATOR, NOBODY, nameof(BksGripperType.EGI_80), Element.Of<BksGripperType>()),
			new AdiParameterDescriptor(BksParameterCode.sw_version_txt, AdiParameterGroup.Identification, AdiParameterFlags.NONE, OPERATOR, NOBODY, "5.2.0", Text(32)),
			new AdiParameterDescriptor(BksParameterCode.build_info, AdiParameterGroup.Identification, AdiParameterFlags.NONE, OPERATOR, NOBODY, "simulated module", Text(32)),
			new AdiParameterDescriptor(BksParameterCode.fieldbus_type, AdiParameterGroup.Identification, AdiParameterFlags.NONE, OPERATOR, NOBODY, nameof(BksFieldbusType.Profinet), Element.Of<BksFieldbusType>()),
			new AdiParameterDescriptor(BksParameterCode.firmware_path, AdiParameterGroup.Identification, AdiParameterFlags.NONE, SERVICE, NOBODY, "/fw/module.bin", Text(48)),
			new AdiParameterDescriptor(BksParameterCode.actual_user, AdiParameterGroup.Access, AdiParameterFlags.NONE, OPERATOR, NOBODY, nameof(BksUserLevel.OPERATOR), Element.Of<BksUserLevel>()),
			new AdiParameterDescriptor(BksParameterCode.login, AdiParameterGroup.Access, AdiParameterFlags.NONE, NOBODY, OPERATOR, string.Empty, Text(8)),
			new AdiParameterDescriptor(BksParameterCode.ctrl_authority, AdiParameterGroup.Access, AdiParameterFlags.NONE, OPERATOR, SERVICE, nameof(BksControlAuthority.FIELDBUS), Element.Of<BksControlAuthority>()),
			new AdiParameterDescriptor(BksParameterCode.slave_id, AdiParameterGroup.Access, AdiParameterFlags.NONE, OPERATOR, OPERATOR, "12", Number(JsonSocketDataType.UINT8, 1, 247)),
			new AdiParameterDescriptor(BksParameterCode.plc_sync_output, AdiParameterGroup.Access, AdiParameterFlags.REBOOT | AdiParameterFlags.FIELDBUS, OPERATOR, USER, "False", new Element(JsonSocketDataType.BOOL, 1, 0, 1)),
			new AdiParameterDescriptor(BksParameterCode.actual_pos, AdiParameterGroup.Motion, AdiParameterFlags.NONE, OPERATOR, NOBODY, "0", Number(JsonSocketDataType.FLOAT, -5, 85, "mm")),
			new AdiParameterDescriptor(BksParameterCode.set_pos, AdiParameterGroup.Motion, AdiParameterFlags.NONE, OPERATOR, OPERATOR, "0", Number(JsonSocketDataType.FLOAT, 0, 80, "mm")),
			new AdiParameterDescriptor(BksParameterCode.min_pos, AdiParameterGroup.Motion, AdiParameterFlags.NONE, OPERATOR, USER, "0", Number(JsonSocketDataType.FLOAT, 0, 80, "mm")),
			new AdiParameterDescriptor(BksParameterCode.max_pos, AdiParameterGroup.Motion, AdiParameterFlags.NONE, OPERATOR, USER, "80", Number(JsonSocketDataType.FLOAT, 0, 80, "mm")),
			new AdiParameterDescriptor(BksParameterCode.min_vel, AdiParameterGroup.Motion, AdiParameterFlags.NONE, OPERATOR, USER, "2", Number(JsonSocketDataType.FLOAT, 0.1, 300, "mm/s")),
			new AdiParameterDescriptor(BksParameterCode.max_vel, AdiParameterGroup.Motion, AdiParameterFlags.NONE, OPERATOR, USER, "200", Number(JsonSocketDataType.FLOAT, 0.1, 300, "mm/s")),
			new AdiParameterDescriptor(BksParameterCode.max_grp_vel, AdiParameterGroup.Gripping, AdiParameterFlags.NONE, OPERATOR, USER, "60", Number(JsonSocketDataType.FLOAT, 0.1, 300, "mm/s")),
			new AdiParameterDescriptor(BksParameterCode.min_grp_force, AdiParameterGroup.Gripping, AdiParameterFlags.NONE, OPERATOR, USER, "40", Number(JsonSocketDataType.FLOAT, 1, 900, "N")),
			new AdiParameterDescriptor(BksParameterCode.max_grp_force, AdiParameterGroup.Gripping, AdiParameterFlags.NONE, OPERATOR, USER, "400", Number(JsonSocketDataType.FLOAT, 1, 900, "N")),
			new AdiParameterDescriptor(BksParameterCode.max_allow_force, AdiParameterGroup.Gripping, AdiParameterFlags.REBOOT, OPERATOR, SERVICE, "450", Number(JsonSocketDataType.FLOAT, 1, 900, "N")),
			new AdiParameterDescriptor(BksParameterCode.grp_pos_margin, AdiParameterGroup.Gripping, AdiParameterFlags.NONE, OPERATOR, USER, "2", Number(JsonSocketDataType.FLOAT, 0, 20, "mm")),
			new AdiParameterDescriptor(BksParameterCode.sys_msg_req, AdiParameterGroup.Diagnostics, AdiParameterFlags.NONE, OPERATOR, OPERATOR, "0", Number(JsonSocketDataType.UINT16, 0, 255)),
			new AdiParameterDescriptor(BksParameterCode.sys_msg_buffer, AdiParameterGroup.Diagnostics, AdiParameterFlags.NONE, OPERATOR, NOBODY, string.Empty, Text(64)),
			new AdiParameterDescriptor(BksParameterCode.dbg_msg_req, AdiParameterGroup.Diagnostics, AdiParameterFlags.NONE, SERVICE, SERVICE, "0", Number(JsonSocketDataType.UINT16, 0, 127)),
			new AdiParameterDescriptor(BksParameterCode.dbg_msg_buffer, AdiParameterGroup.Diagnostics, AdiParameterFlags.NONE, SERVICE, NOBODY, string.Empty, new Element(JsonSocketDataType.BYTES, 64)),
			new AdiParameterDescriptor(BksParameterCode.statistics, AdiParameterGroup.Diagnostics, AdiParameterFlags.NONE, OPERATOR, NOBODY, "0; 0; 0; 0; 0; 0", Number(JsonSocketDataType.UINT32, 0, uint.MaxValue, string.Empty, Enum.GetValues(typeof(BksStatisticsCounter)).Length)),
			new AdiParameterDescriptor(BksParameterCode.reset_reasons, AdiParameterGroup.Diagnostics, AdiParameterFlags.NONE, SERVICE, NOBODY, "0; 0; 0; 0", Number(JsonSocketDataType.UINT16, 0, ushort.MaxValue, string.Empty, 4)),
			new AdiParameterDescriptor(BksParameterCode.internal_params, AdiParameterGroup.Diagnostics, AdiParameterFlags.REBOOT, ROOT, ROOT, string.Empty, new Element(JsonSocketDataType.BYTES, 16)),
			new AdiParameterDescriptor(BksParameterCode.start_fw_flash, AdiParameterGroup.Diagnostics, AdiParameterFlags.NONE, NOBODY, OPERATOR, "0", Number(JsonSocketDataType.UINT8, 0, 5)),
		};

		private static readonly Dictionary<BksParameterCode, AdiParameterDescriptor> table = All.ToDictionary(i => i.Code);

		/// <summary>
		/// The descriptor of the code, or null for a code that no module has.
		/// </summary>
		public static AdiParameterDescriptor Find(BksParameterCode code) {
			return table.TryGetValue(code, out AdiParameterDescriptor descriptor) ? descriptor : null;
		}

		#endregion table
	}
}
