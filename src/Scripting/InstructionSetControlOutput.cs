using System;
using System.Collections.Generic;
using Selvinex.BKS;
using static Selvinex.BKS.BksParameterCode;
using Common = Selvinex.Common;

namespace Melbevex.Scripting
{
    /// <summary>
    /// A script to send custom control bits to the gripper.
    /// </summary>
    public class InstructionSetControlOutput : ScriptInstruction
    {
        /// <summary>
        /// Device limits in thousandths, read once on first use of a min/max sentinel and kept for
        /// the life of this instance.
        /// </summary>
        private int? minpos;
        private int? maxpos;
        private int? minvel;
        private int? maxvel;
        private int? minforce;
        private int? maxforce;

        /// <summary>
        /// Gets the control bits
        /// </summary>
        public BksControlFlags Flags { get; private set; }

        /// <summary>
        /// Gets the position to move to. Minimum and maximum position are represented by special values.
        /// </summary>
        public double Position { get; private set; }

        /// <summary>
        /// Gets the velocity to move with. Minimum and maximum velocity are represented by special values.
        /// </summary>
        public double Velocity { get; private set; }

        /// <summary>
        /// Gets the force to grip with. Minimum and maximum force are represented by special values.
        /// </summary>
        public double Force { get; private set; }

        /// <summary>
        /// Creates a new InstructionSetControlOutput with given bits, position, velocity and force
        /// </summary>
        /// <param name="flags">The control bits to send</param>
        /// <param name="position">The position to move to. Minimum and maximum position are represented by special values.</param>
        /// <param name="velocity">The velocity to move with. Minimum and maximum velocity are represented by special values.</param>
        /// <param name="force">The force to grip with. Minimum and maximum force are represented by special values.</param>
        public InstructionSetControlOutput(BksControlFlags flags, double position, double velocity, double force) : base(ScriptInstructionIdentifier.SET_CONTROL_OUTPUT)
        {
            Flags = flags;
            Position = position;
            Velocity = velocity;
            Force = force;
        }

        /// <summary>
        /// Sends the bits with zero position, velocity and force.
        /// </summary>
        public InstructionSetControlOutput(BksControlFlags flags) : this(flags, 0, 0, 0) { }

        /// <summary>
        /// This version has no GPE, so that bit is cleared and force is set to 0.
        /// </summary>
        public InstructionSetControlOutput(InstructionSetControlOutputV5 instruction) : this(instruction.Flags & ~BksControlFlags.GPE, instruction.Position, instruction.Velocity, 0) { }

        /// <summary>
        /// Creates an instruction with the given settings.
        /// </summary>
        /// <param name="settings">A variable number of Tuples where first item is the name of the parameter and second item its value</param>
        internal InstructionSetControlOutput(params (string name, string value)[] settings) : this(BksControlFlags.None)
        {
            foreach ((string name, string value) in settings)
            {
                // Flags are hex text, dashes removed, e.g. "00-00-00-01" parses as 0x00000001.
                if (name.Trim().Equals(nameof(Flags), StringComparison.InvariantCultureIgnoreCase)
                    && uint.TryParse(value.Replace("-", ""), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out uint flags))
                {
                    Flags = (BksControlFlags)flags;
                }
                else if (name.Trim().Equals(nameof(Position), StringComparison.InvariantCultureIgnoreCase)
                    && TryStringToDouble(value, out double position))
                {
                    Position = position;
                }
                else if (name.Trim().Equals(nameof(Velocity), StringComparison.InvariantCultureIgnoreCase)
                    && TryStringToDouble(value, out double velocity))
                {
                    Velocity = velocity;
                }
                else if (name.Trim().Equals(nameof(Force), StringComparison.InvariantCultureIgnoreCase)
                    && TryStringToDouble(value, out double force))
                {
                    Force = force;
                }
            }
        }

        public override string ToString()
        {
            string strposition;
            if (Position == double.MaxValue)
            {
                strposition = Common.Localizer.GetString(("max. position", "max. Position"));
            }
            else if (Position == double.MinValue)
            {
                strposition = Common.Localizer.GetString(("min. position", "min. Position"));
            }
            else
            {
                strposition = Common.Localizer.GetString(("position {0} mm", "Position {0} mm"), Position);
            }

            string strvelocity;
            if (Velocity == double.MaxValue)
            {
                strvelocity = Common.Localizer.GetString(("max. velocity", "max. Geschwindigkeit"));
            }
            else if (Velocity == double.MinValue)
            {
                strvelocity = Common.Localizer.GetString(("min. velocity", "min. Geschwindigkeit"));
            }
            else
            {
                strvelocity = Common.Localizer.GetString(("velocity {0} mm/s", "Geschwindigkeit {0} mm/s"), Velocity);
            }
            
            string strforce;
            if (Force == double.MaxValue)
            {
                strforce = Common.Localizer.GetString(("max. force", "max. Kraft"));
            }
            else if (Force == double.MinValue)
            {
                strforce = Common.Localizer.GetString(("min. force", "min. Kraft"));
            }
            else
            {
                strforce = Common.Localizer.GetString(("force {0} N", "Kraft {0} N"), Force);
            }
            return Common.Localizer.GetString(("{0}: bits '{1}', {2}, {3}, {4}", "{0}: Bits '{1}', {2}, {3}, {4}"), 
                base.ToString(), 
                string.Join(" + ", Bks.GetControlShortNames(Flags)), 
                strposition, 
                strvelocity, 
                strforce);
        }

        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            // Written as dash-separated hex bytes, the form the settings constructor parses back.
            yield return (nameof(Flags).ToLower(), BitConverter.ToString(Common.Bytes.Extract(BitConverter.GetBytes((uint)Flags), 0, 4, true)));
            yield return (nameof(Position).ToLower(), DoubleToString(Position));
            yield return (nameof(Velocity).ToLower(), DoubleToString(Velocity));
            yield return (nameof(Force).ToLower(), DoubleToString(Force));
        }

        /// <summary>
        /// Sends once and sets no delay, so the step ends after this call without checking status.
        /// </summary>
        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            // Unlike a move step, values are truncated, not rounded: 12.3456 mm becomes 12345, and
            // device limits are used unchanged.
            int controlpos = Position switch
            {
                double.MinValue => minpos ??= (int)(socket.ReadParameter(min_pos).GetValue() * 1000),
                double.MaxValue => maxpos ??= (int)(socket.ReadParameter(max_pos).GetValue() * 1000),
                _ => (int)(Position * 1000)
            };
            int controlvel = Velocity switch
            {
                double.MinValue => minvel ??= (int)(socket.ReadParameter(min_vel).GetValue() * 1000),
                double.MaxValue => maxvel ??= (int)(socket.ReadParameter(max_vel).GetValue() * 1000),
                _ => (int)(Velocity * 1000)
            };
            int controlforce = Force switch
            {
                double.MinValue => minforce ??= (int)(socket.ReadParameter(min_grp_force).GetValue() * 1000),
                double.MaxValue => maxforce ??= (int)(socket.ReadParameter(max_grp_force).GetValue() * 1000),
                _ => (int)(Force * 1000)
            };

            socket.WriteControl(Flags, control_pos: controlpos, control_vel: controlvel, control_force: controlforce);
        }
    }
}
