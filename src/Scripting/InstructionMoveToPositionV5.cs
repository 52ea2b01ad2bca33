using System;
using System.Collections.Generic;
using Selvinex.BKS;
using static Selvinex.BKS.Bks;
using static Selvinex.BKS.BksParameterCode;
using static Selvinex.BKS.BksControlFlags;
using static Selvinex.BKS.BksStatusFlags;
using Common = Selvinex.Common;

namespace Melbevex.Scripting
{
    /// <summary>
    /// A script to move the gripper to a position. 
    /// </summary>
    public class InstructionMoveToPositionV5 : ScriptInstruction
    {
        /// <summary>
        /// Device limits in thousandths, read once per run on first use of a min/max sentinel and
        /// cleared by Initialize.
        /// </summary>
        private int? minpos;
        private int? maxpos;
        private int? minvel;
        private int? maxvel;

        /// <summary>
        /// Gets the position to move to. Minimum and maximum position are represented by special values.
        /// </summary>
        public double Position { get; private set; }

        /// <summary>
        /// Gets the velocity to move with. Minimum and maximum velocity are represented by special values.
        /// </summary>
        public double Velocity { get; private set; }

        /// <summary>
        /// Gets a value whether to move relative to the current position.
        /// </summary>
        public bool Relative { get; private set; }

        /// <summary>
        /// Gets a value whether to activate the gripping process detection (GPE) before moving. GPE is activated during the whole movement and deactivated afterwards.
        /// </summary>
        public bool Gpe { get; private set; }

        /// <summary>
        /// Creates a InstructionMoveToPositionV5 with given position, velocity, relative and gpe value
        /// </summary>
        /// <param name="position">The position to move to. Minimum and maximum position are represented by special values.</param>
        /// <param name="velocity">The velocity to move with. Minimum and maximum velocity are represented by special values.</param>
        /// <param name="relative">A value whether to move relative to the current position.</param>
        /// <param name="gpe">A value whether to activate the gripping process detection before moving. GPE is activated during the whole movement and deactivated afterwards.</param>
        public InstructionMoveToPositionV5(double position, double velocity, bool relative, bool gpe) : base(ScriptInstructionIdentifier.MOVE_TO_POSITION_V5)
        {
            Position = position;
            Velocity = velocity;
            Relative = relative;
            Gpe = gpe;
        }

        /// <summary>
        /// Creates a new InstructionMoveToPositionV5 as copy of an older version.
        /// </summary>
        /// <param name="instruction">An older version of this instruction.</param>
        public InstructionMoveToPositionV5(InstructionMoveToPosition instruction) : this(instruction.Position, instruction.Velocity, instruction.Relative, false) { }

        /// <summary>
        /// Creates an instruction with the given settings.
        /// </summary>
        /// <param name="settings">A variable number of Tuples where first item is the name of the parameter and second item its value</param>
        internal InstructionMoveToPositionV5(params (string name, string value)[] settings) : this(double.MinValue, double.MinValue, false, false)
        {
            // Unknown names and unparsable values are skipped, so missing settings keep the
            // defaults of min. position, min. velocity, absolute and GPE off.
            foreach ((string name, string value) in settings)
            {
                // Names match after trimming and ignoring case, so " GPE " and "gpe" both set Gpe.
                if (name.Trim().Equals(nameof(Position), StringComparison.InvariantCultureIgnoreCase)
                    && TryStringToDouble(value, out double position))
                {
                    Position = position;
                }
                else if (name.Trim().Equals(nameof(Velocity), StringComparison.InvariantCultureIgnoreCase)
                    && TryStringToDouble(value, out double velocity))
                {
                    Velocity = velocity;
                }
                else if (name.Trim().Equals(nameof(Relative), StringComparison.InvariantCultureIgnoreCase)
                    && TryStringToBoolean(value, out bool relative))
                {
                    Relative = relative;
                }
                else if (name.Trim().Equals(nameof(Gpe), StringComparison.InvariantCultureIgnoreCase)
                    && TryStringToBoolean(value, out bool gpe))
                {
                    Gpe = gpe;
                }
            }
        }

        /// <summary>
        /// Sentinels double.MaxValue and double.MinValue are shown as max./min. text instead of
        /// their huge numeric value.
        /// </summary>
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
            string strgpe = Common.Localizer.GetString((Gpe ? ("GPE on", "GPE ein") : ("GPE off", "GPE aus")));

            return $"{base.ToString()}: " +
                $"{strposition} {Common.Localizer.GetString((Relative ? ("relative", "relativ") : ("absolute", "absolut")))}, " +
                $"{strvelocity}, " +
                $"{strgpe}";
        }

        /// <summary>
        /// Names are written in lower case; the settings constructor matches them
        /// case-insensitively, so the round trip holds.
        /// </summary>
        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            yield return (nameof(Position).ToLower(), DoubleToString(Position));
            yield return (nameof(Velocity).ToLower(), DoubleToString(Velocity));
            yield return (nameof(Relative).ToLower(), BooleanToString(Relative));
            yield return (nameof(Gpe).ToLower(), BooleanToString(Gpe));
        }

        /// <summary>
        /// Called repeatedly: the first call sends the move, later calls poll status until
        /// PosReached, with delay asking for the next call after 100 ms.
        /// </summary>
        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            if (IsNeverExecuted)
            {
                // Values are sent in thousandths of mm, e.g. 12.3456 mm becomes 12346. Device
                // limits are nudged 0.0005 inward before rounding so the target stays inside the
                // range, e.g. a max of 80.0004 gives 80000 rather than 80001.
                int targetposition = Position switch
                {
                    double.MinValue => minpos ??=
                        (int)Math.Round((socket.ReadParameter(min_pos).GetValue() + 0.0005) * 1000, 0),
                    double.MaxValue => maxpos ??=
                        (int)Math.Round((socket.ReadParameter(max_pos).GetValue() - 0.0005) * 1000, 0),
                    _ => (int)Math.Round(Position * 1000, 0)
                };

                // Same conversion as position, in thousandths of mm/s, with min/max read from the
                // device and cached.
                int targetvelocity = Velocity switch
                {
                    double.MinValue => minvel ??=
                        (int)Math.Round((socket.ReadParameter(min_vel).GetValue() + 0.0005) * 1000, 0),
                    double.MaxValue => maxvel ??=
                        (int)Math.Round((socket.ReadParameter(max_vel).GetValue() - 0.0005) * 1000, 0),
                    _ => (int)Math.Round(Velocity * 1000, 0)
                };

                // Targets are written first with only FastStop set; the second write adds the move
                // flag, so the command starts from values already in place.
                socket.WriteControl(FastStop, control_pos: targetposition, control_vel: targetvelocity, control_force: 0);
                // The GPE bit is sent together with the move flag, so it is only set for this
                // movement command.
                socket.WriteControl(FastStop | (Relative ? PosRelativeFlag : PosAbsoluteFlag) | (Gpe ? BksControlFlags.GPE : 0));

                delay = 100;
            }
            else
            {
                StatusInfo status = socket.ReadStatus();
                // A device error aborts the script at once with the device error code.
                if (status.Flags.HasFlag(Error))
                    throw new Common.ErrorInfo(Common.Localizer.GetString(
                        ("The execution is aborted with the error {0}!",
                        "Die Ausführung ist mit dem Fehler {0} abgebrochen!"),
                        status.ErrorCode));

                // An infeasible move never reaches PosReached, so it is reported as a failure
                // instead of polling forever.
                if (status.WarningCode == BksErrorCode.WRN_NOT_FEASIBLE)
                    throw new Common.ErrorInfo(Common.Localizer.GetString(
                        ("The execution is aborted with the warning {0}!",
                        "Die Ausführung ist mit der Warnung {0} abgebrochen!"),
                        status.WarningCode));
                // Leaving delay unchanged once PosReached is set ends this step.
                if (!status.Flags.HasFlag(PosReached))
                {
                    delay = 100;
                }
            }
        }

        /// <summary>
        /// Cached limits are dropped so a new run reads them again, e.g. from another gripper.
        /// </summary>
        public override void Initialize()
        {
            maxpos = minpos = maxvel = minvel = null;
        }
    }
}
