using Selvinex;
using Selvinex.Common;
using Selvinex.BKS;
using System;
using System.Collections.Generic;

namespace Melbevex.Scripting
{
    /// <summary>
    /// Instruction to grip a workpiece in version V5.
    /// </summary>
    public class InstructionGripWorkpieceV5 : ScriptInstruction
    {
        private int? minforce = null;

        private int? maxforce = null;

        private int? minpos = null;

        private int? maxpos = null;

        private int? minvel = null;

        private int? maxvel = null;

        /// <summary>
        /// Gets the force setting to use.
        /// </summary>
        public double Force { get; private set; }

        /// <summary>
        /// Gets the position setting to use.
        /// </summary>
        public double? Position { get; private set; }

        /// <summary>
        /// Gets the velocity setting to use.
        /// </summary>
        public double? Velocity { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the gripping is set to outer gripping.
        /// </summary>
        public bool Outer { get; private set; }

        /// <summary>
        /// Gets a value indicating whether GPE is enabled.
        /// </summary>
        public bool Gpe { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstructionGripWorkpieceV5"/> class.
        /// </summary>
        /// <param name="force">The force setting to use.</param>
        /// <param name="position">The position setting to use.</param>
        /// <param name="velocity">The velocity setting to use.</param>
        /// <param name="outer">Use outer gripping, otherwise inner gripping.</param>
        /// <param name="gpe">Use GPE, otherwise no GPE.</param>
        public InstructionGripWorkpieceV5(double force, double? position, double? velocity, bool outer, bool gpe) : base(ScriptInstructionIdentifier.GRIP_WORKPIECE_V5)
        {
            this.Force = force;
            this.Position = position;
            this.Velocity = velocity;
            this.Outer = outer;
            this.Gpe = gpe;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstructionGripWorkpieceV5"/> class.
        /// </summary>
        /// <param name="instruction">The previous instruction for this one.</param>
        public InstructionGripWorkpieceV5(InstructionGripWorkpiece instruction)
            : this(instruction.Force == double.MinValue || instruction.Force == double.MaxValue ? instruction.Force : double.MinValue, instruction.Position, 0, instruction.Outer, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstructionGripWorkpieceV5"/> class.
        /// </summary>
        /// <param name="settings">The instruction settings to configure.</param>
        internal InstructionGripWorkpieceV5(params (string Key, string Value)[] settings) : this(double.MinValue, null, null, true, false)
        {
            foreach (var setting in settings)
            {
                // Keys are trimmed and compared without case, and a value that fails to parse
                // leaves the default in place, so an empty settings list gives minimum force, no
                // position, no velocity, outer gripping and GPE off.
                if (setting.Key.Trim().Equals(nameof(Force), StringComparison.InvariantCultureIgnoreCase) && TryStringToDouble(setting.Value, out double force))
                {
                    this.Force = force;
                }
                else if (setting.Key.Trim().Equals(nameof(Position), StringComparison.InvariantCultureIgnoreCase) && TryStringToDouble(setting.Value, out double pos))
                {
                    this.Position = pos;
                }
                else if (setting.Key.Trim().Equals(nameof(Velocity), StringComparison.InvariantCultureIgnoreCase) && TryStringToDouble(setting.Value, out double vel))
                {
                    this.Velocity = vel;
                }
                else if (setting.Key.Trim().Equals(nameof(Outer), StringComparison.InvariantCultureIgnoreCase) && TryStringToBoolean(setting.Value, out bool outer))
                {
                    this.Outer = outer;
                }
                else if (setting.Key.Trim().Equals(nameof(Gpe), StringComparison.InvariantCultureIgnoreCase) && TryStringToBoolean(setting.Value, out bool gpe))
                {
                    this.Gpe = gpe;
                }
            }
        }

        /// <summary>
        /// Returns a string representation of this instance including the name and the parameters of the instruction.
        /// </summary>
        /// <returns>
        /// A string representation of this instance.
        /// </returns>
        public override string ToString()
        {
            string force = this.Force == double.MaxValue ? Localizer.GetString((en: "max. force", de: "max. Kraft")) : this.Force == double.MinValue ? Localizer.GetString((en: "min. force", de: "min. Kraft")) : Localizer.GetString((en: "force {0}%", de: "Kraft {0}%"), this.Force);
            string position = this.Position == null ? string.Empty : this.Position == double.MaxValue ? Localizer.GetString((en: ", max. position", de: ", max. Position")) : this.Position == double.MinValue ? Localizer.GetString((en: ", min. position", de: ", min. Position")) : Localizer.GetString((en: ", position {0} mm", de: ", Position {0} mm"), this.Position);
            string velocity = this.Velocity == null ? string.Empty : this.Velocity == double.MaxValue ? Localizer.GetString((en: ", max. velocity", de: ", max. Geschwindigkeit")) : this.Velocity == double.MinValue ? Localizer.GetString((en: ", min. velocity", de: ", min. Geschwindigkeit")) : Localizer.GetString((en: ", velocity {0} mm/s", de: ", Geschwindigkeit {0} mm/s"), this.Velocity);

            return $"{base.ToString()}: {force} {Localizer.GetString(this.Outer ? (en: "outer", de: "außen") : (en: "inner", de: "innen"))}{position}{velocity}, {Localizer.GetString(this.Gpe ? (en: "GPE on", de: "GPE ein") : (en: "GPE off", de: "GPE aus"))}";
        }

        /// <summary>
        /// Gets a collection of settings used by this instruction instance.
        /// </summary>
        /// <returns>
        /// A collection of setting key/value pairs.
        /// </returns>
        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            yield return (nameof(Force).ToLower(), DoubleToString(this.Force));
            if (this.Position != null)
            {
                yield return (nameof(Position).ToLower(), DoubleToString((double)this.Position));
            }
            if (this.Velocity != null)
            {
                yield return (nameof(Velocity).ToLower(), DoubleToString((double)this.Velocity));
            }
            yield return (nameof(Outer).ToLower(), BooleanToString(this.Outer));
            yield return (nameof(Gpe).ToLower(), BooleanToString(this.Gpe));
        }

        /// <summary>
        /// The script instruction implementation to execute this instruction.
        /// </summary>
        /// <param name="socket">The communication socket for the gripper.</param>
        /// <param name="delay">The delay until the next communication is performed with the gripper.</param>
        /// <param name="messages">A list of messages generated by execute, empty if no messages.</param>
        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            if (this.IsNeverExecuted)
            {
                BksControlFlags ctrl = BksControlFlags.None;

                // double.MinValue and double.MaxValue stand for the gripper's own minimum and
                // maximum, and any other value is a percentage truncated to int. The minimum is
                // read once as min_grp_force over max_grp_force in percent, so 20 over 80 gives
                // 25, and it is cached until Initialize resets it.
                int force = this.Force == double.MinValue ? minforce ?? (this.minforce = (int)(100 * socket.ReadParameter(BksParameterCode.min_grp_force).GetValue() / socket.ReadParameter(BksParameterCode.max_grp_force).GetValue())).Value : this.Force == double.MaxValue ? maxforce ?? (this.maxforce = 100).Value : (int)this.Force;

                int position = 0;
                if (this.Position != null)
                {
                    if (this.Position == double.MinValue)
                    {
                        // Adding 0.0005 before rounding to micrometres keeps the result inside the
                        // limit: a min_pos of 0.0124 mm gives 12.9, which rounds to 13, not 12.
                        position = this.minpos ?? (this.minpos = (int)Math.Round((socket.ReadParameter(BksParameterCode.min_pos).GetValue() + 0.0005) * 1000, 0)).Value;
                    }
                    else if (this.Position == double.MaxValue)
                    {
                        // Subtracting 0.0005 keeps the maximum inside the limit the same way: a
                        // max_pos of 30.0126 mm gives 30012.1, which rounds to 30012, not 30013.
                        position = this.maxpos ?? (this.maxpos = (int)Math.Round((socket.ReadParameter(BksParameterCode.max_pos).GetValue() - 0.0005) * 1000, 0)).Value;
                    }
                    else
                    {
                        // Positions are in millimetres and are sent as whole micrometres, so
                        // 12.3456 mm becomes 12346.
                        position = (int)Math.Round((double)this.Position * 1000, 0);
                    }

                    // A set position selects gripping at a position; without one, plain workpiece
                    // gripping is used and the position sent stays 0.
                    ctrl |= BksControlFlags.GrpWpAtPos;
                }
                else
                {
                    ctrl |= BksControlFlags.GrpWp;
                }

                // A velocity of 0 is sent when no velocity is set.
                int velocity = 0;
                if (this.Velocity != null)
                {
                    if (this.Velocity == double.MinValue)
                    {
                        velocity = this.minvel ?? (this.minvel = (int)Math.Round((socket.ReadParameter(BksParameterCode.min_vel).GetValue() + 0.0005) * 1000, 0)).Value;
                    }
                    else if (this.Velocity == double.MaxValue)
                    {
                        double minVel = Math.Round(socket.ReadParameter(BksParameterCode.min_vel).GetValue() + 0.0005, 3);
                        double maxVel = Math.Round(socket.ReadParameter(BksParameterCode.max_grp_vel).GetValue() - 0.0005, 3);
                        // The maximum velocity scales with the force percent and is clamped to the
                        // device limits, so a limit of 0.2 mm/s at 50% force gives 0.1 mm/s, or
                        // 100 µm/s. The value is cached, so a later change of force does not
                        // change it until Initialize runs.
                        velocity = this.maxvel ?? (this.maxvel = (int)Math.Round(Utils.AdjustToRange(maxVel * force / 100, minVel, maxVel) * 1000, 0)).Value;
                    }
                    else
                    {
                        velocity = (int)Math.Round((double)this.Velocity * 1000, 0);
                    }
                }

                // The GripDir flag marks inner gripping; outer gripping leaves it clear.
                if (!this.Outer)
                {
                    ctrl |= BksControlFlags.GripDir;
                }

                if (this.Gpe)
                {
                    ctrl |= BksControlFlags.ActivateGpe;
                }

                // The set values are written first under FastStop alone, and the command flags
                // follow in a second write, so that the command starts with the new values already
                // in place.
                socket.WriteControl(BksControlFlags.FastStop, position, velocity, force);
                socket.WriteControl(BksControlFlags.FastStop | ctrl);

                // The first call always polls again after 100 ms.
                delay = 100;
            }
            else
            {
                var status = socket.ReadStatus();
                if (status.Flags.HasFlag(BksStatusFlags.Error))
                {
                    throw new ErrorInfo(Localizer.GetString((en: "The execution is aborted with the error {0}!", de: "Die Ausführung ist mit dem Fehler {0} abgebrochen!"), status.ErrorCode));
                }

                // Only the not-feasible warning aborts; all other warnings are ignored while
                // polling.
                if (status.WarningCode == BksErrorCode.WRN_NOT_FEASIBLE)
                {
                    throw new ErrorInfo(Localizer.GetString((en: "The execution is aborted with the warning {0}!", de: "Die Ausführung ist mit der Warnung {0} abgebrochen!"), status.WarningCode));
                }

                if (status.Flags.HasFlag(BksStatusFlags.NoWpDetected))
                {
                    throw new ErrorInfo(Localizer.GetString((en: "No workpiece is detected!", de: "Kein Werkstück ist detektiert!")));
                }

                // Leaving delay unchanged once WpGripped is set ends the polling for this step.
                if (!status.Flags.HasFlag(BksStatusFlags.WpGripped))
                {
                    delay = 100;
                }
            }
        }

        /// <summary>
        /// Initializes this instance for execution without referring to a socket or trying to read data from the gripper.
        /// </summary>
        public override void Initialize()
        {
            // The six cached device limits are dropped so that the next run reads them again from
            // whichever gripper is attached.
            this.minforce = this.maxforce = this.minpos = this.maxpos = this.minvel = this.maxvel = null;
        }
    }
}
