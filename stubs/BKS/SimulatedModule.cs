// Stands in for the gripping module itself (a device; its protocol is not public and it is not rebuilt): the one simulated
// module that every BksSocket holds and talks to instead of a device. It keeps its parameter values (those of a .prmx
// file, else the defaults of AdiParameterDescriptor.All), its passwords, its motion, its history and debug messages,
// and computes every answer from that state.
namespace Selvinex.BKS
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using Selvinex.Common;
	using Selvinex.Flash;


	/// <summary>
	/// A simulated module. Positions are in µm and velocities in µm/s; the jaws move toward their target at the
	/// commanded velocity as time passes. A workpiece lies midway in the stroke: a grip or a jog that meets it stops
	/// there.
	/// </summary>
	internal class SimulatedModule
	{
		/// <summary>
		/// The password of user level L is kept as the value of code PASSWORD_CODE + L (text of up to 8 bytes like
		/// login); the module does not publish these values as parameters.
		/// </summary>
		internal const ushort PASSWORD_CODE = 0x0220;

		/// <summary>
		/// The passwords of a module whose data name none.
		/// </summary>
		private static readonly Dictionary<BksUserLevel, string> DEFAULT_PASSWORDS = new Dictionary<BksUserLevel, string> {
			{ BksUserLevel.OPERATOR, "00000000" }, { BksUserLevel.USER, "user" }, { BksUserLevel.SERVICE, "service" }, { BksUserLevel.ROOT, "root" },
		};

		private const int HISTORY_ENTRIES = 32;
		private const int DEBUG_SLOTS = 128;
		private const int DEBUG_TIME_LENGTH = 14;
		private const string NO_ENTRY = "Idle: no entry";

		private enum Motion { None, Position, Grip, Jog }

		private enum Outcome { PosReached, Gripped, WrongGripped, NoWorkpiece, Blocked, PosLimit }

		private readonly Dictionary<BksParameterCode, AdiParameter> values = new Dictionary<BksParameterCode, AdiParameter>();
		private readonly Dictionary<BksUserLevel, byte[]> passwords = new Dictionary<BksUserLevel, byte[]>();
		private readonly DateTime powerOn = DateTime.Now;
		private readonly double hoursBefore;
		private readonly List<string> history = new List<string>();
		private readonly List<byte[]> debug = new List<byte[]>();
		private int entries;

		private BksControlFlags control;
		private int controlPosition, controlVelocity, controlForce;

		private Motion motion;
		private Outcome outcome;
		private double position, target, speed, gripStart;
		private DateTime updated = DateTime.Now;

		private BksErrorCode warning, error;
		private bool referenced, posReached, noWorkpiece, gripped, wrongGripped, softlimit, notFeasible, cmdSuccess, cmdToggle;
		private bool loader;
		private byte[] upload;

		/// <summary>
		/// Whether the module keeps numbers little-endian.
		/// </summary>
		internal bool IntelFormat { get; private set; }

		/// <summary>
		/// A module with the defaults of every parameter and password, overwritten by the given data (in the module's byte
		/// order); data under a password code become the password of that level.
		/// </summary>
		internal SimulatedModule(bool intelFormat, IDictionary<BksParameterCode, byte[]> data) {
			this.IntelFormat = intelFormat;
			foreach (var descriptor in AdiParameterDescriptor.All) {
				var parameter = new AdiParameter(descriptor, intelFormat);
				parameter.SetText(descriptor.Default);
				this.values[descriptor.Code] = parameter;
			}
			foreach (var item in DEFAULT_PASSWORDS)
				this.passwords[item.Key] = this.ToLoginLength(Bytes.FromString(item.Value));
			foreach (var item in data ?? new Dictionary<BksParameterCode, byte[]>()) {
				if (this.values.TryGetValue(item.Key, out AdiParameter parameter)) {
					if (item.Value.Length != parameter.Descriptor.Length)
						throw new InvalidDataException(string.Format("The value of parameter {0} has {1} bytes, not {2}", parameter.Descriptor, item.Value.Length, parameter.Descriptor.Length));
					parameter.Data = (byte[])item.Value.Clone();
				}
				else {
					var level = (BksUserLevel)((int)item.Key - PASSWORD_CODE);
					if (level >= BksUserLevel.OPERATOR && level <= BksUserLevel.ROOT)
						this.passwords[level] = this.ToLoginLength(item.Value);
				}
			}
			this.position = this.Value(BksParameterCode.actual_pos) * 1000.0;
			this.hoursBefore = this.values[BksParameterCode.statistics].GetValue(0, (int)BksStatisticsCounter.OperatingHours);
			this.Start();
		}

		#region state

		internal byte SlaveId => (byte)this.Value(BksParameterCode.slave_id);

		internal BksUserLevel User => (BksUserLevel)(int)this.Value(BksParameterCode.actual_user);

		internal BksControlAuthority Authority {
			get { return (BksControlAuthority)(int)this.Value(BksParameterCode.ctrl_authority); }
			set { this.values[BksParameterCode.ctrl_authority].SetValue((int)value); this.Debug("Authority " + value); }
		}

		internal BksGripperType Type => (BksGripperType)(int)this.Value(BksParameterCode.module_type);

		internal BksFieldbusType Fieldbus => (BksFieldbusType)(int)this.Value(BksParameterCode.fieldbus_type);

		private double Min => this.Value(BksParameterCode.min_pos) * 1000.0;
		private double Max => this.Value(BksParameterCode.max_pos) * 1000.0;
		private double MinVelocity => this.Value(BksParameterCode.min_vel) * 1000.0;
		private double MaxVelocity => this.Value(BksParameterCode.max_vel) * 1000.0;
		private double MaxGripVelocity => this.Value(BksParameterCode.max_grp_vel) * 1000.0;
		private double Margin => this.Value(BksParameterCode.grp_pos_margin) * 1000.0;
		private double Workpiece => (this.Min + this.Max) / 2.0;

		private double Value(BksParameterCode code) {
			return this.values[code].GetValue();
		}

		/// <summary>
		/// Whether a write of the parameter needs the control authority: those of motion and gripping do.
		/// </summary>
		internal static bool NeedsAuthority(AdiParameterDescriptor descriptor) {
			return descriptor.Group == AdiParameterGroup.Motion || descriptor.Group == AdiParameterGroup.Gripping;
		}

		/// <summary>
		/// The lowest user level that may send the command.
		/// </summary>
		internal static BksUserLevel LevelOf(BksCommandCode code) {
			switch (code) {
				case BksCommandCode.SingleReference:
				case BksCommandCode.ZeroVectorSearch:
					return BksUserLevel.SERVICE;
				case BksCommandCode.ErasePersistentUserData:
					return BksUserLevel.ROOT;
				default:
					return BksUserLevel.OPERATOR;
			}
		}

		#endregion state

		#region parameters

		/// <summary>
		/// The data of the parameter in the module's byte order. The operating hours count on from those of the data since
		/// power-on.
		/// </summary>
		internal byte[] Read(BksParameterCode code) {
			this.Advance();
			if (code == BksParameterCode.statistics)
				this.values[code].SetValue(0, (int)BksStatisticsCounter.OperatingHours, Math.Floor(this.hoursBefore + (DateTime.Now - this.powerOn).TotalHours));
			return (byte[])this.values[code].Data.Clone();
		}

		/// <summary>
		/// Takes the data of the parameter (in the module's byte order) and does what the parameter asks for. Each write but
		/// a request of a debug message adds a debug message.
		/// </summary>
		internal void Write(BksParameterCode code, byte[] data) {
			this.Advance();
			if (code != BksParameterCode.dbg_msg_req)
				this.Debug("Write " + Bks.GetParameterIdentifier(code) + " " + BitConverter.ToString(data));
			if (code == BksParameterCode.login) {
				var match = this.passwords.Where(i => i.Value.SequenceEqual(this.ToLoginLength(data))).Select(i => (BksUserLevel?)i.Key).FirstOrDefault();
				if (match.HasValue)
					this.values[BksParameterCode.actual_user].SetValue((int)match.Value);
				return;
			}
			this.values[code].Data = (byte[])data.Clone();
			switch (code) {
				case BksParameterCode.sys_msg_req:
					var index = (int)this.Value(code);
					var text = index < this.history.Count ? this.history[index] : NO_ENTRY;
					this.values[BksParameterCode.sys_msg_buffer].SetText(text.Length > 64 ? text.Substring(0, 64) : text);
					break;
				case BksParameterCode.dbg_msg_req:
					var slot = (int)this.Value(code);
					var bytes = slot < this.debug.Count ? this.debug[slot] : new byte[this.values[BksParameterCode.dbg_msg_buffer].Descriptor.Length];
					this.values[BksParameterCode.dbg_msg_buffer].Data = this.IntelFormat ? (byte[])bytes.Clone() : Bytes.SwapPairs(bytes);
					break;
				case BksParameterCode.start_fw_flash:
					var mode = (int)this.Value(code);
					if (mode == 1 || mode == 5) {
						// The module waits in its boot loader until it is restarted.
						this.Halt();
						this.loader = true;
					}
					else if (mode == 2) {
						// An Ethernet module flashes the image uploaded before and restarts.
						this.Flashed(this.upload != null && FirmwareBuildInfo.Find(this.upload, 0, this.upload.Length, out FirmwareBuildInfo info) ? info.VersionString : null);
					}
					break;
			}
		}

		/// <summary>
		/// A password or login text as 8 bytes, cut or padded with zero bytes.
		/// </summary>
		private byte[] ToLoginLength(byte[] data) {
			var length = this.values[BksParameterCode.login].Descriptor.Length;
			return data.Take(length).Concat(new byte[Math.Max(0, length - data.Length)]).ToArray();
		}

		/// <summary>
		/// Keeps a firmware image for start_fw_flash 2.
		/// </summary>
		internal void Upload(string name, byte[] data) {
			this.upload = (byte[])data.Clone();
			this.Debug("Upload " + name + ", " + data.Length + " bytes");
		}

		internal bool InLoader => this.loader;

		/// <summary>
		/// Restarts after flashing: with the version of the build that was programmed, or with the old firmware and the
		/// warning WRN_FLASH_FAILED when none was (version null).
		/// </summary>
		internal void Flashed(string version) {
			this.loader = false;
			if (version != null) {
				var parameter = this.values[BksParameterCode.sw_version_txt];
				parameter.SetText(version.Length > parameter.Descriptor.Length ? version.Substring(0, parameter.Descriptor.Length) : version);
			}
			this.Restart();
			if (version != null)
				this.Log(0, "Firmware " + version);
			else
				this.Warn(BksErrorCode.WRN_FLASH_FAILED);
		}

		/// <summary>
		/// Puts the parameters that the filter selects and a user may write (login aside) back to their defaults, and
		/// clears the history. A factory reset takes those up to USER outside the access settings, an erase all.
		/// </summary>
		private void Reset(Func<AdiParameterDescriptor, bool> filter) {
			foreach (var descriptor in AdiParameterDescriptor.All.Where(i => i.Write != BksUserLevel.NO_ACCESS && i.Code != BksParameterCode.login && filter(i)))
				this.values[descriptor.Code].SetText(descriptor.Default);
			this.history.Clear();
		}

		#endregion parameters

		#region control

		/// <summary>
		/// Takes a control: a flag that rises (or is repeated by a toggled RptCmdTgl) starts its command; the jog flags
		/// move as long as they are held; without FastStop, or while shutdown is prepared, nothing moves. Values not given
		/// stay as last written.
		/// </summary>
		internal ControlInfo Control(BksControlFlags flags, int? position, int? velocity, int? force) {
			this.Advance();
			var rising = flags & ~this.control;
			if (((flags ^ this.control) & BksControlFlags.RptCmdTgl) != 0)
				rising = flags;
			this.control = flags;
			this.controlPosition = position ?? this.controlPosition;
			this.controlVelocity = velocity ?? this.controlVelocity;
			this.controlForce = force ?? this.controlForce;
			var info = new ControlInfo(flags, this.controlPosition, this.controlVelocity, this.controlForce);
			this.Debug("Control " + string.Join(" ", Bks.GetControlShortNames(flags)) + " " + info.Position + " " + info.Velocity + " " + info.Force);

			if (rising.HasFlag(BksControlFlags.Ack) && (this.error != 0 || this.warning != 0)) {
				this.Log(0, "Acknowledged " + Bks.GetErrorName(this.error != 0 ? this.error : this.warning));
				this.error = this.warning = 0;
			}
			if (!flags.HasFlag(BksControlFlags.FastStop) || flags.HasFlag(BksControlFlags.PrepShutdown)) {
				this.Halt();
				return info;
			}
			if (rising.HasFlag(BksControlFlags.Softreset)) {
				this.Restart();
				return info;
			}
			if (this.error != 0)
				return info;

			var jog = flags.HasFlag(BksControlFlags.JogPositive) ? 1 : flags.HasFlag(BksControlFlags.JogNegative) ? -1 : 0;
			if (jog != 0 && (rising & (BksControlFlags.JogPositive | BksControlFlags.JogNegative)) != 0)
				this.Jog(jog);
			else if (jog == 0 && this.motion == Motion.Jog)
				this.Halt();

			if (rising.HasFlag(BksControlFlags.Stop)) {
				this.Begin();
				this.Halt();
				this.cmdSuccess = true;
			}
			else if (rising.HasFlag(BksControlFlags.Ref)) {
				this.Reference();
			}
			else if (rising.HasFlag(BksControlFlags.PosAbsolute)) {
				this.MoveTo(this.controlPosition);
			}
			else if (rising.HasFlag(BksControlFlags.PosRelative)) {
				this.MoveTo(this.position + this.controlPosition);
			}
			else if ((rising & (BksControlFlags.GrpWp | BksControlFlags.GrpWpAtPos)) != 0) {
				this.Grip(flags.HasFlag(BksControlFlags.GripDir), rising.HasFlag(BksControlFlags.GrpWpAtPos));
			}
			else if (rising.HasFlag(BksControlFlags.ReleaseWp)) {
				this.Release();
			}
			else if (rising.HasFlag(BksControlFlags.BrakeTest)) {
				this.Begin();
				if (Bks.HasBrake(this.Type))
					this.cmdSuccess = true;
				else
					this.Refuse();
			}
			return info;
		}

		/// <summary>
		/// Executes a command at once.
		/// </summary>
		internal void Command(BksCommandCode code) {
			this.Advance();
			this.Debug("Command " + code);
			this.Begin();
			switch (code) {
				case BksCommandCode.FastStop:
					this.Halt();
					break;
				case BksCommandCode.Referencing:
				case BksCommandCode.SingleReference:
					this.referenced = true;
					break;
				case BksCommandCode.FactoryReset:
					this.Reset(i => i.Group != AdiParameterGroup.Access && i.Write <= BksUserLevel.USER);
					break;
				case BksCommandCode.ErasePersistentUserData:
					this.Reset(i => true);
					break;
			}
			this.cmdSuccess = true;
		}

		/// <summary>
		/// The status as it is now.
		/// </summary>
		internal StatusInfo Status() {
			this.Advance();
			var flags = BksStatusFlags.None;
			if (this.control.HasFlag(BksControlFlags.FastStop) && !this.control.HasFlag(BksControlFlags.PrepShutdown) && this.error == 0)
				flags |= BksStatusFlags.ReadyForOp;
			if (this.Authority == BksControlAuthority.FIELDBUS)
				flags |= BksStatusFlags.CtrlAuthorityFb;
			if (this.control.HasFlag(BksControlFlags.PrepShutdown))
				flags |= BksStatusFlags.ReadyForSd;
			if (this.control.HasFlag(BksControlFlags.ReleaseBrk) && Bks.HasBrake(this.Type))
				flags |= BksStatusFlags.BrakeReleased;
			if (this.control.HasFlag(BksControlFlags.ActivateGpe))
				flags |= BksStatusFlags.GpeActivated;
			if (this.motion == Motion.Grip)
				flags |= BksStatusFlags.WpPreGripStarted;
			if (this.warning != 0)
				flags |= BksStatusFlags.Warning;
			if (this.error != 0)
				flags |= BksStatusFlags.Error;
			flags |= (this.notFeasible ? BksStatusFlags.NotFeasible : 0)
				| (this.cmdSuccess ? BksStatusFlags.CmdSuccess : 0)
				| (this.cmdToggle ? BksStatusFlags.CmdRcvdTgl : 0)
				| (this.softlimit ? BksStatusFlags.SoftlimitReached : 0)
				| (this.referenced ? BksStatusFlags.Referenced : 0)
				| (this.posReached ? BksStatusFlags.PosReached : 0)
				| (this.noWorkpiece ? BksStatusFlags.NoWpDetected : 0)
				| (this.gripped ? BksStatusFlags.WpGripped : 0)
				| (this.wrongGripped ? BksStatusFlags.WrongWpGripped : 0);
			return new StatusInfo(flags, (int)Math.Round(this.position), this.warning, this.error);
		}

		/// <summary>
		/// A new command is received: the results of the last one are dropped.
		/// </summary>
		private void Begin() {
			this.cmdToggle = !this.cmdToggle;
			this.cmdSuccess = this.posReached = this.noWorkpiece = this.notFeasible = this.softlimit = false;
			this.warning = 0;
		}

		private void MoveTo(double destination) {
			this.Begin();
			// Half a µm of tolerance, as positions are sent in whole µm.
			if (destination < this.Min - 0.5 || destination > this.Max + 0.5) {
				this.Refuse();
				return;
			}
			this.gripped = this.wrongGripped = false;
			this.Move(Motion.Position, destination, Math.Min(Math.Max(this.controlVelocity, this.MinVelocity), this.MaxVelocity), Outcome.PosReached);
		}

		/// <summary>
		/// Closes (outer grip) or opens (inner grip) the jaws until they meet the workpiece; gripping at a position
		/// expects it within grp_pos_margin of the control position and stops at the far end of that window.
		/// </summary>
		private void Grip(bool inner, bool atPosition) {
			this.Begin();
			var direction = inner ? 1.0 : -1.0;
			var end = inner ? this.Max : this.Min;
			if (atPosition)
				end = Math.Min(Math.Max(this.controlPosition + direction * this.Margin, this.Min), this.Max);
			var contact = (this.Workpiece - this.position) * direction > 0 && (end - this.Workpiece) * direction >= 0;
			var wrong = atPosition && Math.Abs(this.Workpiece - this.controlPosition) > this.Margin;
			this.gripStart = this.position;
			this.gripped = this.wrongGripped = false;
			var velocity = this.controlVelocity > 0 ? Math.Min(Math.Max(this.controlVelocity, this.MinVelocity), this.MaxGripVelocity) : this.MaxGripVelocity;
			this.Move(Motion.Grip, contact ? this.Workpiece : end, velocity, contact ? (wrong ? Outcome.WrongGripped : Outcome.Gripped) : Outcome.NoWorkpiece);
			this.Count(BksStatisticsCounter.Grips);
		}

		/// <summary>
		/// Moves the jaws back to where the last grip started.
		/// </summary>
		private void Release() {
			this.Begin();
			if (!this.gripped) {
				this.Refuse();
				return;
			}
			this.gripped = this.wrongGripped = false;
			this.Move(Motion.Position, this.gripStart, this.MaxGripVelocity, Outcome.PosReached);
		}

		private void Jog(int direction) {
			this.Begin();
			var end = direction > 0 ? this.Max : this.Min;
			var contact = (this.Workpiece - this.position) * direction > 0 && (end - this.Workpiece) * direction >= 0;
			this.gripped = this.wrongGripped = false;
			this.Move(Motion.Jog, contact ? this.Workpiece : end, Math.Min(Math.Max(this.controlVelocity, this.MinVelocity), this.MaxVelocity), contact ? Outcome.Blocked : Outcome.PosLimit);
		}

		private void Reference() {
			this.Begin();
			this.referenced = this.cmdSuccess = true;
		}

		private void Move(Motion kind, double destination, double velocity, Outcome result) {
			this.motion = kind;
			this.target = destination;
			this.speed = velocity;
			this.outcome = result;
			this.Count(BksStatisticsCounter.Movements);
			this.Advance();
		}

		private void Halt() {
			this.motion = Motion.None;
		}

		/// <summary>
		/// Moves the jaws on by the time passed since the last call; a motion that reaches its target ends with its
		/// outcome.
		/// </summary>
		private void Advance() {
			var now = DateTime.Now;
			if (this.motion != Motion.None) {
				var step = this.speed * (now - this.updated).TotalSeconds;
				if (Math.Abs(this.target - this.position) <= step)
					this.Reach();
				else
					this.position += Math.Sign(this.target - this.position) * step;
			}
			this.updated = now;
			this.values[BksParameterCode.actual_pos].SetValue(this.position / 1000.0);
		}

		private void Reach() {
			this.position = this.target;
			this.motion = Motion.None;
			switch (this.outcome) {
				case Outcome.PosReached:
					this.posReached = this.cmdSuccess = true;
					break;
				case Outcome.Gripped:
					this.gripped = this.cmdSuccess = true;
					break;
				case Outcome.WrongGripped:
					this.gripped = this.wrongGripped = true;
					break;
				case Outcome.NoWorkpiece:
					this.noWorkpiece = true;
					break;
				case Outcome.Blocked:
					this.Fail(BksErrorCode.ERR_MOVE_BLOCKED);
					break;
				case Outcome.PosLimit:
					this.softlimit = true;
					this.Warn(BksErrorCode.WRN_POS_LIMIT);
					break;
			}
		}

		private void Refuse() {
			this.notFeasible = true;
			this.Warn(BksErrorCode.WRN_NOT_FEASIBLE);
		}

		private void Warn(BksErrorCode code) {
			this.warning = code;
			this.Count(BksStatisticsCounter.Warnings);
			this.Log(code, Bks.GetErrorName(code));
		}

		private void Fail(BksErrorCode code) {
			this.Halt();
			this.error = code;
			this.Count(BksStatisticsCounter.Errors);
			this.Log(code, Bks.GetErrorName(code));
		}

		/// <summary>
		/// A restart: motion, errors and results are gone, the reference is lost and the user is OPERATOR again.
		/// </summary>
		private void Restart() {
			this.Halt();
			this.control = 0;
			this.error = this.warning = 0;
			this.referenced = this.posReached = this.noWorkpiece = this.gripped = this.wrongGripped = this.softlimit = this.notFeasible = this.cmdSuccess = false;
			this.values[BksParameterCode.actual_user].SetValue((int)BksUserLevel.OPERATOR);
			this.Start();
		}

		private void Start() {
			this.Count(BksStatisticsCounter.PowerOns);
			this.Log(0, "Start");
		}

		private void Count(BksStatisticsCounter counter) {
			var statistics = this.values[BksParameterCode.statistics];
			statistics.SetValue(0, (int)counter, statistics.GetValue(0, (int)counter) + 1);
		}

		#endregion control

		#region history

		/// <summary>
		/// Adds an entry to the history ("h:mm:ss &lt;0xNN&gt; text (file::line)", newest first) and to the debug
		/// messages.
		/// </summary>
		private void Log(BksErrorCode code, string text) {
			var time = DateTime.Now - this.powerOn;
			this.history.Insert(0, string.Format(CultureInfo.InvariantCulture, "{0}:{1:mm\\:ss} <0x{2:X2}> {3} (..\\module::{4})", (int)time.TotalHours, time, (byte)code, text, ++this.entries));
			if (this.history.Count > HISTORY_ENTRIES)
				this.history.RemoveAt(HISTORY_ENTRIES);
			this.Debug(text);
		}

		/// <summary>
		/// Adds a line to the debug messages: slots of a time stamp text and a piece of the line, the newest in slot 0.
		/// </summary>
		private void Debug(string text) {
			var time = DateTime.Now - this.powerOn;
			var stamp = Bytes.FromString(string.Format(CultureInfo.InvariantCulture, "{0}:{1:mm\\:ss\\.fff}", (int)time.TotalHours, time));
			var length = this.values[BksParameterCode.dbg_msg_buffer].Descriptor.Length;
			var line = Bytes.FromString(text + "\r\n");
			for (int offset = 0; offset < line.Length; offset += length - DEBUG_TIME_LENGTH) {
				var slot = new byte[length];
				Array.Copy(stamp, slot, Math.Min(stamp.Length, DEBUG_TIME_LENGTH));
				Array.Copy(line, offset, slot, DEBUG_TIME_LENGTH, Math.Min(line.Length - offset, length - DEBUG_TIME_LENGTH));
				this.debug.Insert(0, slot);
			}
			if (this.debug.Count > DEBUG_SLOTS)
				this.debug.RemoveRange(DEBUG_SLOTS, this.debug.Count - DEBUG_SLOTS);
		}

		#endregion history
	}
}
