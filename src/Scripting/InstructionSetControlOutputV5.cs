/*
 * Represents one script step that writes a control word to the device: a set of control flags plus
 * a position, a velocity and a force. An instance can be built from explicit values, from an older
 * InstructionSetControlOutput, or from name/value settings pairs. GetSettings produces pairs in
 * the same shape that the settings constructor reads back. On execution, double.MinValue and
 * double.MaxValue act as markers for the device's own lower or upper limit. Those limits are read
 * from device parameters and cached in the nullable fields, then all values are scaled and passed
 * to WriteControl.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Melbevex.Scripting
{
    public class InstructionSetControlOutputV5 : ScriptInstruction
    {
        /// <summary>
        /// Limits are read from the device on the first execution that needs them. The ??=
        /// assignments keep them for every later execution of this instance, so each limit is read
        /// at most once per instance.
        /// </summary>
        private int? minpos;
        private int? maxpos;
        private int? minvel;
        private int? maxvel;
        private int? minforce;
        private int? maxforce;

        public BksControlFlags Flags { get; private set; }
        public double Position { get; private set; }
        public double Velocity { get; private set; }
        public double Force { get; private set; }

        public InstructionSetControlOutputV5(BksControlFlags flags, double position, double velocity, double force)
        : base(ScriptInstructionIdentifier.SET_CONTROL_OUTPUT_V5)
        {
            Flags = flags;
            Position = position;
            Velocity = velocity;
            Force = force;
        }

        public InstructionSetControlOutputV5(BksControlFlags flags)
        : this(flags, 0, 0, 0)
        {
        }

        /// <summary>
        /// Converts the older instruction by copying its position and velocity, clearing bit
        /// 0x00040000 from its flags and setting the force to zero.
        /// </summary>
        public InstructionSetControlOutputV5(InstructionSetControlOutput instruction)
        : this(instruction.Flags & ~(BksControlFlags)0x00040000, instruction.Position, instruction.Velocity, 0)
        {
        }

        /// <summary>
        /// Starts from no flags and zero values. Each pair is matched by its trimmed name, ignoring
        /// case. A pair with an unknown name or an unparsable value is skipped, so the earlier
        /// value stays, and a later valid duplicate overrides an earlier one.
        /// </summary>
        internal InstructionSetControlOutputV5(params (string, string)[] settings)
        : this(BksControlFlags.None)
        {
            foreach ((var Name, var Value) in settings)
            {
                // Flags arrive as hyphen-separated hex bytes, as written by GetSettings. Removing
                // the hyphens turns e.g. 12-34-56-78 into 12345678 for a single hex parse.
                if (Name.Trim().Equals(nameof(Flags), StringComparison.InvariantCultureIgnoreCase) &&
                    uint.TryParse(Value.Replace("-", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var flags))
                {
                    Flags = (BksControlFlags)flags;
                }
                else if (Name.Trim().Equals(nameof(Position), StringComparison.InvariantCultureIgnoreCase) &&
                         TryStringToDouble(Value, out var position))
                {
                    Position = position;
                }
                else if (Name.Trim().Equals(nameof(Velocity), StringComparison.InvariantCultureIgnoreCase) &&
                         TryStringToDouble(Value, out var velocity))
                {
                    Velocity = velocity;
                }
                else if (Name.Trim().Equals(nameof(Force), StringComparison.InvariantCultureIgnoreCase) &&
                         TryStringToDouble(Value, out var force))
                {
                    Force = force;
                }
            }
        }

        public override string ToString()
        {
            string position;
            // The limit markers are shown as min. or max. text instead of the raw extreme double
            // value.
            if (Position == double.MaxValue) position = Localizer.GetString(("max. position", "max. Position"));
            else if (Position == double.MinValue) position = Localizer.GetString(("min. position", "min. Position"));
            else position = Localizer.GetString(("position {0} mm", "Position {0} mm"), Position);

            string velocity;
            if (Velocity == double.MaxValue) velocity = Localizer.GetString(("max. velocity", "max. Geschwindigkeit"));
            else if (Velocity == double.MinValue) velocity = Localizer.GetString(("min. velocity", "min. Geschwindigkeit"));
            else velocity = Localizer.GetString(("velocity {0} mm/s", "Geschwindigkeit {0} mm/s"), Velocity);

            string force;
            if (Force == double.MaxValue) force = Localizer.GetString(("max. force", "max. Kraft"));
            else if (Force == double.MinValue) force = Localizer.GetString(("min. force", "min. Kraft"));
            else force = Localizer.GetString(("force {0}%", "Kraft {0}%"), Force);

            return Localizer.GetString(("{0}: bits '{1}', {2}, {3}, {4}", "{0}: Bits '{1}', {2}, {3}, {4}"),
                base.ToString(), string.Join(" + ", Bks.GetControlShortNames(Flags)), position, velocity, force);
        }

        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            yield return (nameof(Flags).ToLower(), BitConverter.ToString(Bytes.Extract(BitConverter.GetBytes((uint)Flags), 0, 4, true)));
            yield return (nameof(Position).ToLower(), DoubleToString(Position));
            yield return (nameof(Velocity).ToLower(), DoubleToString(Velocity));
            yield return (nameof(Force).ToLower(), DoubleToString(Force));
        }

        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            int pos;
            // Positions and velocities are sent as integers 1000 times the millimetre value,
            // truncated, so 12.5 mm becomes 12500. A limit marker is replaced by the device's
            // limit parameter, scaled the same way.
            if (Position == double.MinValue) pos = minpos ??= (int)(socket.ReadParameter(BksParameterCode.min_pos).GetValue() * 1000);
            else if (Position == double.MaxValue) pos = maxpos ??= (int)(socket.ReadParameter(BksParameterCode.max_pos).GetValue() * 1000);
            else pos = (int)(Position * 1000);

            int vel;
            if (Velocity == double.MinValue) vel = minvel ??= (int)(socket.ReadParameter(BksParameterCode.min_vel).GetValue() * 1000);
            else if (Velocity == double.MaxValue) vel = maxvel ??= (int)(socket.ReadParameter(BksParameterCode.max_vel).GetValue() * 1000);
            else vel = (int)(Velocity * 1000);

            int force;
            // Force is sent as a percentage of the maximum gripping force. The minimum marker
            // becomes 100 * min / max, so a minimum of 20 and a maximum of 200 give 10. The
            // maximum marker is 100, and any other value is truncated to an int.
            if (Force == double.MinValue) force = minforce ??= (int)(100 * socket.ReadParameter(BksParameterCode.min_grp_force).GetValue() / socket.ReadParameter(BksParameterCode.max_grp_force).GetValue());
            else if (Force == double.MaxValue) force = maxforce ??= 100;
            else force = (int)Force;

            socket.WriteControl(Flags, pos, vel, force);
        }
    }
}
