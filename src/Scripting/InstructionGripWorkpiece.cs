/*
 * Defines a script step that makes the gripper grip a workpiece with a force and an optional
 * position and velocity, where double.MinValue and double.MaxValue stand for the device's own
 * minimum and maximum. The first execution converts these values to scaled integer setpoints and
 * sends two control writes. Device limits are read once for this and cached until Initialize
 * clears them. Each later execution polls the status and throws an ErrorInfo on an error, a
 * not-feasible warning or a missing workpiece. Otherwise it asks for a 100 delay until the
 * workpiece is reported gripped.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace Melbevex.Scripting {
    public class InstructionGripWorkpiece: ScriptInstruction {
        /// <summary>
        /// Device limits already converted to integer setpoints; null means not yet read, so each
        /// one is fetched from the socket at most once between calls to Initialize.
        /// </summary>
        private int? minforce = null, maxforce = null, minpos = null, maxpos = null, minvel = null, maxvel = null;
        public double Force { get; private set; }
        public double? Position { get; private set; }
        public double? Velocity { get; private set; }
        public bool Outer { get; private set; }
        public InstructionGripWorkpiece(double force, double? position, double? velocity, bool outer): base(ScriptInstructionIdentifier.GRIP_WORKPIECE) {
            this.Force = force;
            this.Position = position;
            this.Velocity = velocity;
            this.Outer = outer;
        }
        /// <summary>
        /// Defaults to the minimum force, an outer grip and no position or velocity. Only matching
        /// names whose values the base conversion helpers accept overwrite these, and a later
        /// duplicate wins.
        /// </summary>
        internal InstructionGripWorkpiece(params (string Name, string Value)[] settings): this(double.MinValue, null, null, true) {
            foreach((string Name, string Value) setting in settings) {
                if(setting.Name.Trim().Equals("Force", StringComparison.InvariantCultureIgnoreCase) && TryStringToDouble(setting.Value, out double force))
                    Force = force;
                else if (setting.Name.Trim().Equals("Position", StringComparison.InvariantCultureIgnoreCase) && TryStringToDouble(setting.Value, out double position))
                    Position = position;
                 else if (setting.Name.Trim().Equals("Velocity", StringComparison.InvariantCultureIgnoreCase) && TryStringToDouble(setting.Value, out double velocity))
                    Velocity = velocity;
                else if (setting.Name.Trim().Equals("Outer", StringComparison.InvariantCultureIgnoreCase) && TryStringToBoolean(setting.Value, out bool outer))
                    Outer = outer;
            }
        }
        public override string ToString() {
            // Example: Force 50 with Outer false, no position and Velocity 20 gives the base text
            // followed by ": force 50 N inner, velocity 20 mm/s".
            var force = Force == double.MaxValue
                    ? Localizer.GetString(("max. force", "max. Kraft"))
                    : Force == double.MinValue
                        ? Localizer.GetString(("min. force", "min. Kraft"))
                        : Localizer.GetString(("force {0} N", "Kraft {0} N"), Force);
            var position = !Position.HasValue
                    ? string.Empty
                    : Position == double.MaxValue
                        ? Localizer.GetString((", max. position", ", max. Position"))
                        : Position == double.MinValue
                            ? Localizer.GetString((", min. position", ", min. Position"))
                            : Localizer.GetString((", position {0} mm", ", Position {0} mm"), Position);
            var velocity = !Velocity.HasValue
                    ? string.Empty
                    : Velocity == double.MaxValue
                        ? Localizer.GetString((", max. velocity", ", max. Geschwindigkeit"))
                        : Velocity == double.MinValue
                            ? Localizer.GetString((", min. velocity", ", min. Geschwindigkeit"))
                            : Localizer.GetString((", velocity {0} mm/s", ", Geschwindigkeit {0} mm/s"), Velocity);
            return base.ToString() + ": " + force + " " + Localizer.GetString(Outer ? ("outer", "außen") : ("inner", "innen")) + position + velocity;
        }
        internal override IEnumerable<(string Key, string Value)> GetSettings() {
            // Position and Velocity are written only when set, so a missing key reads back as null
            // through the settings constructor.
            yield return ("Force".ToLower(), DoubleToString(Force));
            if (Position.HasValue)
                yield return ("Position".ToLower(), DoubleToString(Position.Value));
            if(Velocity.HasValue)
                yield return ("Velocity".ToLower(), DoubleToString(Velocity.Value));
            yield return ("Outer".ToLower(), BooleanToString(Outer));
        }
        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages) {
            if(IsNeverExecuted) {
                BksControlFlags flags = BksControlFlags.None;
                // Explicit values are scaled by 1000 and rounded, so 12.3456 becomes 12346. Device
                // limits are first moved 0.0005 inward so the rounded setpoint stays within the
                // limit: a minimum of 0.1234 gives 124 rather than 123, and a maximum of 0.9876
                // gives 987 rather than 988.
                int f_des = Force == double.MinValue
                    ? minforce ?? (minforce = (int)Math.Round((socket.ReadParameter(BksParameterCode.min_grp_force).GetValue() + 0.0005) * 1000.0, 0)).Value
                    : Force == double.MaxValue
                        ? maxforce ?? (maxforce = (int)Math.Round((socket.ReadParameter(BksParameterCode.max_grp_force).GetValue() - 0.0005) * 1000.0, 0)).Value
                        : (int)Math.Round(Force * 1000.0, 0);
                int d_des = 0;
                // A position selects the grip-at-position flag; without one the position setpoint
                // stays 0, and without a velocity the velocity setpoint also stays 0.
                if(Position.HasValue) {
                    d_des = Position == double.MinValue
                        ? minpos ?? (minpos = (int)Math.Round((socket.ReadParameter(BksParameterCode.min_pos).GetValue() + 0.0005) * 1000.0, 0)).Value
                        : Position == double.MaxValue
                            ? maxpos ?? (maxpos = (int)Math.Round((socket.ReadParameter(BksParameterCode.max_pos).GetValue() - 0.0005) * 1000.0, 0)).Value
                            : (int)Math.Round(Position.Value * 1000.0, 0);
                    flags |= BksControlFlags.GrpWpAtPos;
                } else
                    flags |= BksControlFlags.GrpWp;
                int v_des = 0;
                if(Velocity.HasValue) {
                    v_des = Velocity == double.MinValue
                        ? minvel ?? (minvel = (int)Math.Round((socket.ReadParameter(BksParameterCode.min_vel).GetValue() + 0.0005) * 1000.0, 0)).Value
                        : Velocity == double.MaxValue
                            ? maxvel ?? (maxvel = (int)Math.Round((socket.ReadParameter(BksParameterCode.max_vel).GetValue() - 0.0005) * 1000.0, 0)).Value
                            : (int)Math.Round(Velocity.Value * 1000.0, 0);
                }
                if(!Outer)
                    flags |= BksControlFlags.GripDir;
                // The setpoints go out in a write of their own with only FastStop set, before the
                // write that adds the grip and direction flags. Swapping the two writes would
                // raise the grip flags before the new setpoints are sent.
                socket.WriteControl(BksControlFlags.FastStop, d_des, v_des, f_des);
                socket.WriteControl(BksControlFlags.FastStop | flags);
                delay = 100; // wait for next sleep command for too small polling avoidance of gripper status
            } else {
                // The checks run in this order, so an error flag is reported ahead of a
                // not-feasible warning, and both ahead of a missing workpiece. Once the workpiece
                // is gripped, delay keeps the value the caller passed in.
                var status = socket.ReadStatus();
                if(status.Flags.HasFlag(BksStatusFlags.Error))
                    throw new ErrorInfo(Localizer.GetString(
                        ("The execution is aborted with the error {0}!", "Die Ausführung ist mit dem Fehler {0} abgebrochen!"),
                        status.ErrorCode));
                if(status.WarningCode == BksErrorCode.WRN_NOT_FEASIBLE)
                    throw new ErrorInfo(Localizer.GetString(
                        ("The execution is aborted with the warning {0}!", "Die Ausführung ist mit der Warnung {0} abgebrochen!"),
                            status.WarningCode));
                if(status.Flags.HasFlag(BksStatusFlags.NoWpDetected))
                    throw new ErrorInfo(Localizer.GetString(("No workpiece is detected!", "Kein Werkstück ist detektiert!")));
                if(!status.Flags.HasFlag(BksStatusFlags.WpGripped))
                    delay = 100; // wait for next check for finishing gripping action
            }
        }
        /// <summary>
        /// Clearing the cached limits makes the next first execution read them from the device
        /// again.
        /// </summary>
        public override void Initialize() { maxvel = minvel = maxpos = minpos = maxforce = minforce = null; }
    }
}
