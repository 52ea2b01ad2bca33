// Stands in for the maker's BKS library (replacement written for this project): the socket through which the program
// talks to a module. The module protocol is not public and a module is a device, so nothing is rebuilt of either: every
// socket works on ONE simulated module that it holds (SimulatedModule), whatever its port.
namespace Selvinex.BKS
{
	using System;
	using System.Linq;
	using System.Threading;
	using Selvinex.Common;
	using Selvinex.Flash;
	using Selvinex.IO;


	/// <summary>
	/// Reads and writes the parameters, the status and the control of its module and sends what it exchanged to its
	/// listeners. A request that the module refuses throws an ErrorInfo.
	/// </summary>
	public abstract class BksSocket
	{
		#region events

		public class ParameterReadEvent : TimeEvent
		{
			public AdiParameter Parameter { get; private set; }

			public ParameterReadEvent(BksSocket socket, AdiParameter parameter) : base(socket) {
				this.Parameter = parameter;
			}

			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Parameter);
			}
		}

		public class ParameterWrittenEvent : TimeEvent
		{
			public AdiParameter Parameter { get; private set; }

			public ParameterWrittenEvent(BksSocket socket, AdiParameter parameter) : base(socket) {
				this.Parameter = parameter;
			}

			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Parameter);
			}
		}

		/// <summary>
		/// The status read, and its 16 bytes as the module sent them.
		/// </summary>
		public class StatusReadEvent : TimeEvent
		{
			public StatusInfo Status { get; private set; }
			public byte[] Data { get; private set; }

			public StatusReadEvent(BksSocket socket, StatusInfo status, byte[] data) : base(socket) {
				this.Status = status;
				this.Data = data;
			}

			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Status);
			}
		}

		/// <summary>
		/// The control written, and its 16 bytes as sent to the module: flags (big-endian), position, velocity and force
		/// (in the module's byte order).
		/// </summary>
		public class ControlWrittenEvent : TimeEvent
		{
			public ControlInfo Control { get; private set; }
			public byte[] Data { get; private set; }

			public ControlWrittenEvent(BksSocket socket, ControlInfo control, byte[] data) : base(socket) {
				this.Control = control;
				this.Data = data;
			}

			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Control);
			}
		}

		/// <summary>
		/// The module refused a request because its user level is below the one required.
		/// </summary>
		public class UserWarningEvent : TimeEvent
		{
			public BksUserLevel Required { get; private set; }

			public UserWarningEvent(BksSocket socket, BksUserLevel required) : base(socket) {
				this.Required = required;
			}

			public override string ToString() {
				return Strings.WordSequence(base.ToString(), this.Required);
			}
		}

		/// <summary>
		/// The module refused a request because another channel holds the control authority.
		/// </summary>
		public class AuthorityWarningEvent : TimeEvent
		{
			public AuthorityWarningEvent(BksSocket socket) : base(socket) {
			}
		}

		#endregion events

		private event Action<TimeEvent> OnExchange = delegate {};

		private AdiParameterDescriptor[] metadata;

		internal SimulatedModule Module { get; private set; }

		public CommunicationPort Port { get; private set; }

		/// <summary>
		/// The control authority of the channel this socket talks through.
		/// </summary>
		public BksControlAuthority WriteAuthority { get; private set; }

		/// <summary>
		/// Whether the module keeps its numbers little-endian.
		/// </summary>
		public bool HasIntelLittleEndian => this.Module.IntelFormat;

		private protected BksSocket(CommunicationPort port, BksControlAuthority authority, SimulatedModule module) {
			this.Port = port;
			this.WriteAuthority = authority;
			this.Module = module;
		}

		/// <summary>
		/// Whether the module answers this socket.
		/// </summary>
		protected virtual bool Answers => true;

		public void Subscribe(IListener listener) {
			this.OnExchange += listener.OnEvent;
		}

		private void Send(TimeEvent e) {
			this.OnExchange(e);
		}

		/// <summary>
		/// Throws when the module does not answer.
		/// </summary>
		private protected virtual void Exchange() {
			if (!this.Answers)
				throw new ErrorInfo(Localizer.GetString(("The module does not answer!", "Das Modul antwortet nicht!")));
		}

		private void RequireUser(BksUserLevel required) {
			if (required > this.Module.User) {
				this.Send(new UserWarningEvent(this, required));
				throw new ErrorInfo(Localizer.GetString(("The user level {0} is required!", "Die Nutzerstufe {0} ist erforderlich!"), required));
			}
		}

		private void RequireAuthority() {
			if (this.Module.Authority != this.WriteAuthority) {
				this.Send(new AuthorityWarningEvent(this));
				throw new ErrorInfo(Localizer.GetString(("The control authority is {0}, not {1}!", "Die Steuerhoheit ist {0}, nicht {1}!"), this.Module.Authority, this.WriteAuthority));
			}
		}

		#region connection and metadata

		/// <summary>
		/// Makes sure that the module answers; a module restarted after flashing takes the build that was programmed. The
		/// simulated module answers at once or not at all, so there is nothing to wait for up to timeout (ms).
		/// </summary>
		public void EnsureConnection(double timeout = 0.0) {
			this.Exchange();
			if (this.Module.InLoader)
				this.Module.Flashed(FlashProtocol.TryTakeProgrammed(this.Port, out string version) ? version : null);
		}

		/// <summary>
		/// Reads which parameters the module has.
		/// </summary>
		public void ReadMetadata() {
			this.Exchange();
			this.metadata = AdiParameterDescriptor.All;
		}

		private AdiParameterDescriptor[] Metadata {
			get {
				if (this.metadata == null)
					this.ReadMetadata();
				return this.metadata;
			}
		}

		public bool HasParameter(BksParameterCode code) {
			return Array.Exists(this.Metadata, i => i.Code == code);
		}

		/// <summary>
		/// A parameter of the module, without data.
		/// </summary>
		public AdiParameter CreateParameter(BksParameterCode code) {
			var descriptor = Array.Find(this.Metadata, i => i.Code == code);
			if (descriptor == null)
				throw new ErrorInfo(Localizer.GetString(("The module has no parameter {0}!", "Das Modul hat keinen Parameter {0}!"), Bks.GetParameterIdentifier(code)));
			return new AdiParameter(descriptor, this.HasIntelLittleEndian);
		}

		/// <summary>
		/// Every parameter of the module, without data.
		/// </summary>
		public AdiParameter[] CreateParameters() {
			return this.Metadata.Select(i => new AdiParameter(i, this.HasIntelLittleEndian)).ToArray();
		}

		#endregion connection and metadata

		#region parameters

		/// <summary>
		/// Reads the module's value into the parameter, which also keeps it as its snapshot.
		/// </summary>
		public AdiParameter ReadParameter(AdiParameter parameter) {
			this.Exchange();
			this.RequireUser(parameter.Descriptor.Read);
			parameter.ImportRawData(this.Module.Read(parameter.Descriptor.Code), this.HasIntelLittleEndian);
			parameter.CopyDataToSnapshot();
			this.Send(new ParameterReadEvent(this, parameter.Clone()));
			return parameter;
		}

		public AdiParameter ReadParameter(BksParameterCode code) {
			return this.ReadParameter(this.CreateParameter(code));
		}

		/// <summary>
		/// Writes the parameter's value to the module. It is refused below the parameter's write level, without the
		/// control authority for a parameter of motion or gripping, and out of the parameter's range.
		/// </summary>
		public void WriteParameter(AdiParameter parameter) {
			this.Exchange();
			this.RequireUser(parameter.Descriptor.Write);
			if (SimulatedModule.NeedsAuthority(parameter.Descriptor))
				this.RequireAuthority();
			if (parameter.GetValidity() != AdiParameterValidity.Valid)
				throw new ErrorInfo(Localizer.GetString(("The module refuses the value '{0}' of the parameter {1}!", "Das Modul lehnt den Wert '{0}' des Parameters {1} ab!"), parameter.TextWithUnit, Bks.GetParameterIdentifier(parameter.Descriptor.Code)));
			var data = new AdiParameter(parameter.Descriptor, this.HasIntelLittleEndian);
			data.ImportRawData(parameter.Data, parameter.IntelFormat);
			this.Module.Write(parameter.Descriptor.Code, data.Data);
			this.Send(new ParameterWrittenEvent(this, parameter.Clone()));
		}

		public void WriteParameter(BksParameterCode code, double value) {
			var parameter = this.CreateParameter(code);
			parameter.SetValue(value);
			this.WriteParameter(parameter);
		}

		public void WriteParameter(BksParameterCode code, string text) {
			var parameter = this.CreateParameter(code);
			parameter.SetText(text);
			this.WriteParameter(parameter);
		}

		#endregion parameters

		#region status, control and commands

		public StatusInfo ReadStatus() {
			this.Exchange();
			var status = this.Module.Status();
			this.Send(new StatusReadEvent(this, status, status.ToBytes(this.HasIntelLittleEndian)));
			return status;
		}

		/// <summary>
		/// Writes the control flags with the position (µm), velocity (µm/s) and force; a value not given stays as last
		/// written. Needs the control authority.
		/// </summary>
		public void WriteControl(BksControlFlags flags, int? control_pos = null, int? control_vel = null, int? control_force = null) {
			this.Exchange();
			this.RequireAuthority();
			var control = this.Module.Control(flags, control_pos, control_vel, control_force);
			this.Send(new ControlWrittenEvent(this, control, control.ToBytes(this.HasIntelLittleEndian)));
		}

		/// <summary>
		/// Sends a command; it needs the control authority and, for some commands, a user level.
		/// </summary>
		public void SendCommand(BksCommandCode code) {
			this.Exchange();
			this.RequireAuthority();
			this.RequireUser(SimulatedModule.LevelOf(code));
			this.Module.Command(code);
		}

		/// <summary>
		/// Sends a command and waits up to timeout (ms) for the module to report CmdSuccess.
		/// </summary>
		public void ExecuteCommandWithSuccess(BksCommandCode code, double timeout) {
			this.SendCommand(code);
			var end = DateTime.Now.AddMilliseconds(timeout);
			while (!this.ReadStatus().Flags.HasFlag(BksStatusFlags.CmdSuccess)) {
				if (DateTime.Now > end)
					throw new ErrorInfo(Localizer.GetString(("The command {0} is not confirmed!", "Der Befehl {0} ist nicht bestätigt!"), code));
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Hands the control authority to a channel and reports it as a write of ctrl_authority.
		/// </summary>
		public void SetAuthority(BksControlAuthority authority) {
			this.Exchange();
			this.Module.Authority = authority;
			var parameter = this.CreateParameter(BksParameterCode.ctrl_authority);
			parameter.SetValue((int)authority);
			this.Send(new ParameterWrittenEvent(this, parameter));
		}

		/// <summary>
		/// Takes the control authority for this socket's channel.
		/// </summary>
		public void SetAuthority() {
			this.SetAuthority(this.WriteAuthority);
		}

		/// <summary>
		/// Logs in with the password and checks that the module's user is the one wanted.
		/// </summary>
		public void ChangeUser(BksUserLevel user, string password) {
			this.WriteParameter(BksParameterCode.login, password);
			var actual = (BksUserLevel)(int)this.ReadParameter(BksParameterCode.actual_user).GetValue();
			if (actual != user)
				throw new ErrorInfo(Localizer.GetString(("The user is {0}, not {1}!", "Der Nutzer ist {0}, nicht {1}!"), actual, user));
		}

		/// <summary>
		/// Releases the fast stop and acknowledges; throws when an error remains.
		/// </summary>
		public void SetOperational() {
			this.WriteControl(BksControlFlags.FastStop);
			this.WriteControl(BksControlFlags.FastStop | BksControlFlags.Ack);
			var status = this.ReadStatus();
			if (status.Flags.HasFlag(BksStatusFlags.Error))
				throw new ErrorInfo(Localizer.GetString(("The error {0} is not acknowledgeable!", "Der Fehler {0} ist nicht quittierbar!"), status.ErrorText));
		}

		/// <summary>
		/// Moves to a position (mm), or by a distance when relative, with a velocity (mm/s) and waits up to timeout (ms)
		/// for it to be reached.
		/// </summary>
		public void ExecutePositioning(double position, double velocity, bool relative, bool gpe, int timeout) {
			this.WriteControl(BksControlFlags.FastStop, (int)Math.Round(position * 1000.0), (int)Math.Round(velocity * 1000.0), 0);
			this.WriteControl(BksControlFlags.FastStop | (relative ? BksControlFlags.PosRelative : BksControlFlags.PosAbsolute) | (gpe ? BksControlFlags.GPE : BksControlFlags.None));
			var end = DateTime.Now.AddMilliseconds(timeout);
			for (var status = this.ReadStatus(); !status.Flags.HasFlag(BksStatusFlags.PosReached); status = this.ReadStatus()) {
				if (status.Flags.HasFlag(BksStatusFlags.Error))
					throw new ErrorInfo(Localizer.GetString(("The positioning is aborted with the error {0}!", "Die Positionierung ist mit dem Fehler {0} abgebrochen!"), status.ErrorText));
				if (status.WarningCode == BksErrorCode.WRN_NOT_FEASIBLE)
					throw new ErrorInfo(Localizer.GetString(("The positioning is aborted with the warning {0}!", "Die Positionierung ist mit der Warnung {0} abgebrochen!"), status.WarningText));
				if (DateTime.Now > end)
					throw new ErrorInfo(Localizer.GetString(("The position is not reached within {0} ms!", "Die Position ist nicht innerhalb von {0} ms erreicht!"), timeout));
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Detects the zero vector offset of the motor.
		/// </summary>
		public void ExecuteZeroVectorSearch() {
			this.ExecuteCommandWithSuccess(BksCommandCode.ZeroVectorSearch, 10000.0);
		}

		#endregion status, control and commands

		public override string ToString() {
			return Strings.WordSequence(this.GetType().Name, this.Port);
		}
	}
}
