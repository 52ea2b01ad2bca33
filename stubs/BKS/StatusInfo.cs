// Stands in for the maker's BKS library (replacement written for this project): the status and the control that a module
// and its master exchange. The 16-byte status layout is invented for this replacement.
namespace Selvinex.BKS
{
	using System;
	using Selvinex.Common;


	/// <summary>
	/// The status a module reports: flags, actual position in µm, and the codes of its warning and error (0: none).
	/// Its 16 bytes hold the flags at 0 (32 bits, big-endian, as the bus monitor reads them), the position at 4 (32 bits
	/// in the module's byte order), the warning code at 12 and the error code at 13.
	/// </summary>
	public class StatusInfo
	{
		public const int LENGTH = 16;

		public BksStatusFlags Flags { get; private set; }
		public int Position { get; private set; }
		public BksErrorCode WarningCode { get; private set; }
		public BksErrorCode ErrorCode { get; private set; }

		public StatusInfo(BksStatusFlags flags, int position, BksErrorCode warningCode, BksErrorCode errorCode) {
			this.Flags = flags;
			this.Position = position;
			this.WarningCode = warningCode;
			this.ErrorCode = errorCode;
		}

		/// <summary>
		/// The status from its 16 bytes, the position little-endian when intelFormat, else big-endian.
		/// </summary>
		public StatusInfo(byte[] data, bool intelFormat) {
			if (data == null || data.Length < LENGTH)
				throw new ArgumentException(string.Format("A status takes {0} bytes", LENGTH), nameof(data));
			this.Flags = (BksStatusFlags)BitConverter.ToUInt32(Ordered(data, 0, false), 0);
			this.Position = BitConverter.ToInt32(Ordered(data, 4, intelFormat), 0);
			this.WarningCode = (BksErrorCode)data[12];
			this.ErrorCode = (BksErrorCode)data[13];
		}

		/// <summary>
		/// The 16 bytes of the status in the given byte order.
		/// </summary>
		public byte[] ToBytes(bool intelFormat) {
			var data = new byte[LENGTH];
			Ordered(BitConverter.GetBytes((uint)this.Flags), 0, false).CopyTo(data, 0);
			Ordered(BitConverter.GetBytes(this.Position), 0, intelFormat).CopyTo(data, 4);
			data[12] = (byte)this.WarningCode;
			data[13] = (byte)this.ErrorCode;
			return data;
		}

		public string WarningText => Bks.GetErrorName(this.WarningCode);
		public string ErrorText => Bks.GetErrorName(this.ErrorCode);
		public string WarningTooltip => this.WarningCode == 0 ? Localizer.GetString(("No warning", "Keine Warnung")) : Localizer.GetString(("Warning {0}: {1}", "Warnung {0}: {1}"), this.WarningText, Bks.GetErrorDescription(this.WarningCode));
		public string ErrorTooltip => this.ErrorCode == 0 ? Localizer.GetString(("No error", "Kein Fehler")) : Localizer.GetString(("Error {0}: {1}", "Fehler {0}: {1}"), this.ErrorText, Bks.GetErrorDescription(this.ErrorCode));

		/// <summary>
		/// The 4 bytes at offset, turned between the host's byte order and the given one.
		/// </summary>
		internal static byte[] Ordered(byte[] data, int offset, bool intelFormat) {
			return Bytes.Extract(data, offset, 4, intelFormat != BitConverter.IsLittleEndian);
		}

		public override string ToString() {
			return Strings.WordSequence(this.Flags, this.Position, this.WarningText, this.ErrorText);
		}
	}


	/// <summary>
	/// The control the master last wrote: flags, position in µm, velocity in µm/s and force (mN, or % on newer firmware).
	/// </summary>
	public class ControlInfo
	{
		public BksControlFlags Flags { get; private set; }
		public int Position { get; private set; }
		public int Velocity { get; private set; }
		public int Force { get; private set; }

		public ControlInfo(BksControlFlags flags, int position, int velocity, int force) {
			this.Flags = flags;
			this.Position = position;
			this.Velocity = velocity;
			this.Force = force;
		}

		/// <summary>
		/// The 16 bytes of the control: the flags big-endian like those of the status, then position, velocity and force
		/// in the given byte order.
		/// </summary>
		internal byte[] ToBytes(bool intelFormat) {
			return Bytes.Combine(
				StatusInfo.Ordered(BitConverter.GetBytes((uint)this.Flags), 0, false),
				StatusInfo.Ordered(BitConverter.GetBytes(this.Position), 0, intelFormat),
				StatusInfo.Ordered(BitConverter.GetBytes(this.Velocity), 0, intelFormat),
				StatusInfo.Ordered(BitConverter.GetBytes(this.Force), 0, intelFormat));
		}

		public override string ToString() {
			return Strings.WordSequence(this.Flags, this.Position, this.Velocity, this.Force);
		}
	}
}
