/*
 * Defines the common base of script instructions. Each subclass supplies its settings as key/value
 * pairs and its own execution step, and the base class tracks whether the step may run again or
 * has finished. Save writes a list of instructions as XML, one element per instruction named after
 * its identifier, with the settings as attributes. Load rebuilds the list by mapping each element
 * name back to a concrete subclass. Edit opens the matching editor for an instruction, and Convert
 * swaps an instruction for the variant that matches a module's version.
 */
using Selvinex.BKS;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using static Selvinex.Common.Localizer;

namespace Melbevex.Scripting
{
    public abstract class ScriptInstruction
    {
        /// <summary>
        /// Used as the file extension, in the dialog filter, and as the name of the XML root
        /// element written by Save. Load does not check the root name.
        /// </summary>
        public const string FILE_EXTENSION = "scrx";


        /// <summary>
        /// Keywords written in place of double.MaxValue and double.MinValue, and of true and false.
        /// When reading a boolean, "true" and "false" are also accepted through bool.TryParse.
        /// </summary>
        private const string KEY_MAX = "max";
        private const string KEY_MIN = "min";
        private const string KEY_YES = "yes";
        private const string KEY_NO = "no";


        /// <summary>
        /// Encodes the execution state. MinValue means not executed since creation or Reset,
        /// MaxValue means complete, and any other value is the earliest time the instruction should
        /// run again. Execute and Reset are the only writers.
        /// </summary>
        private DateTime time = DateTime.MinValue;


        public ScriptInstructionIdentifier Identifier
        {
            get;
            private set;
        }

        public virtual string Description => ToString();

        /// <summary>
        /// Enumerates all settings only to count them, so it is true only for instructions that
        /// persist at least one attribute.
        /// </summary>
        public bool HasSettings => this.GetSettings().ToArray().Length != 0;

        public bool IsNeverExecuted => this.time == DateTime.MinValue;

        /// <summary>
        /// Also true for a never-executed instruction (MinValue). It is false once the instruction
        /// is complete, because DateTime.Now never reaches MaxValue.
        /// </summary>
        public bool IsReady => this.time <= DateTime.Now;

        public bool IsComplete => this.time == DateTime.MaxValue;


        protected ScriptInstruction(ScriptInstructionIdentifier identifier)
        {
            this.Identifier = identifier;
        }
        
        public override string ToString()
        {
            return GetString(this.Identifier);
        }

        /// <summary>
        /// Key/value pairs that Save writes as XML attributes, so each key must be a valid
        /// attribute name. Load passes the read pairs back to the subclass constructor.
        /// </summary>
        internal abstract IEnumerable<(string Key, string Value)> GetSettings();

        /// <summary>
        /// The subclass reports a delay and its messages through the ref parameters. Example: a
        /// delay of 250 leaves the instruction incomplete and ready again 250 ms from now, so the
        /// caller runs it again; a delay of 0 marks it complete.
        /// </summary>
        public List<string> Execute(BksSocket socket)
        {
            uint delay = 0;
            var list = new List<string>();
            this.ExecuteCustom(socket, ref delay, ref list);
            this.time = delay > 0
                ? DateTime.Now.AddMilliseconds(delay)
                : DateTime.MaxValue;
            return list;
        }

        /// <summary>
        /// Must leave delay at 0 to finish, or set a positive number of milliseconds to ask for
        /// another run. Because messages is passed by ref, an override may also replace the list.
        /// </summary>
        protected abstract void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages);

        /// <summary>
        /// ScriptPanel.StartProgram calls this on every entry before the first step. The base
        /// version does nothing.
        /// </summary>
        public virtual void Initialize()
        {
            return;
        }

        public void Reset()
        {
            this.time = DateTime.MinValue;
        }

        public static void Save(string file, IEnumerable<ScriptInstruction> instructions)
        {
            var document = new XmlDocument();
            // The returned nodes are discarded. A single root element receives one child per
            // instruction, in enumeration order.
            _ = document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            var root = document.AppendChild(document.CreateElement(ScriptInstruction.FILE_EXTENSION));
            foreach (var instruction in instructions)
            {
                var child = document.CreateElement(instruction.Identifier.ToString());
                foreach (var setting in instruction.GetSettings())
                {
                    // SetNamedItem replaces an attribute with the same name, so if a subclass
                    // yields a key twice, only the last value is saved.
                    var attribute = document.CreateAttribute(setting.Key);
                    attribute.Value = setting.Value;
                    _ = child.Attributes.SetNamedItem(attribute);
                }
                _ = root.AppendChild(child);
            }
            document.Save(file);
        }

        public static ScriptInstruction[] Load(Stream stream)
        {
            var instructions = new List<ScriptInstruction>();
            var document = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // references.
            document.XmlResolver = null;
            document.Load(stream);
            var root = document.DocumentElement;
            // Only direct children of the root are read. Nodes such as comments have names like
            // #comment, which don't parse as identifiers, so they are skipped.
            foreach (XmlNode child in root.ChildNodes)
            {
                // Element names match the enum without regard to case, so move_to_position and
                // MOVE_TO_POSITION both load. An unknown name adds nothing instead of failing.
                if (Enum.TryParse(child.Name, true, out ScriptInstructionIdentifier identifier))
                {
                    // Copies every attribute as a key/value pair for the subclass constructor to
                    // interpret. Any exception a constructor throws propagates out of Load.
                    var settings = new (string Key, string Value)[child.Attributes.Count];
                    for (int i = 0; i < settings.Length; i++)
                    {
                        settings[i] = (child.Attributes[i].Name, child.Attributes[i].Value);
                    }
                    // The three instructions without settings ignore the attribute array. An
                    // identifier with no branch below is dropped silently.
                    if (identifier == ScriptInstructionIdentifier.ACQUIRE_AUTHORITY)
                    {
                        instructions.Add(new InstructionAcquireAuthority());
                    }
                    else if (identifier == ScriptInstructionIdentifier.SET_OPERATIONAL)
                    {
                        instructions.Add(new InstructionSetOperational());
                    }
                    else if (identifier == ScriptInstructionIdentifier.MOVE_TO_POSITION)
                    {
                        instructions.Add(new InstructionMoveToPosition(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.MOVE_TO_POSITION_V5)
                    {
                        instructions.Add(new InstructionMoveToPositionV5(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.GRIP_WORKPIECE)
                    {
                        instructions.Add(new InstructionGripWorkpiece(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.GRIP_WORKPIECE_V5)
                    {
                        instructions.Add(new InstructionGripWorkpieceV5(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.RELEASE_WORKPIECE)
                    {
                        instructions.Add(new InstructionReleaseWorkpiece());
                    }
                    else if (identifier == ScriptInstructionIdentifier.JOG_TO_BLOCK)
                    {
                        instructions.Add(new InstructionJogToBlock(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.JOG_TO_BLOCK_V52)
                    {
                        instructions.Add(new InstructionJogToBlockV52(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.SET_NUMERIC_PARAMETER)
                    {
                        instructions.Add(new InstructionSetNumericParameter(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.ASSERT_NUMERIC_PARAMETER)
                    {
                        instructions.Add(new InstructionAssertNumericParameter(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.PAUSE_EXECUTION)
                    {
                        instructions.Add(new InstructionPauseExecution(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.GO_TO_LINE)
                    {
                        instructions.Add(new InstructionGoToLine(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.SET_CONTROL_OUTPUT)
                    {
                        instructions.Add(new InstructionSetControlOutput(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.SET_CONTROL_OUTPUT_V5)
                    {
                        instructions.Add(new InstructionSetControlOutputV5(settings));
                    }
                    else if (identifier == ScriptInstructionIdentifier.WAIT_FOR_STATUS)
                    {
                        instructions.Add(new InstructionWaitForStatus(settings));
                    }
                }
            }
            // Returns an empty array when the root has no recognised children.
            return instructions.ToArray();
        }

        public static ScriptInstruction[] Load(string file)
        {
            // The using block closes the file even when parsing throws.
            using (var stream = File.OpenRead(file))
            {
                return Load(stream);
            }
        }

        /// <summary>
        /// Returns the editor's result, and the editor sets output. Instructions with no editor
        /// here make the method return false, and output stays null.
        /// </summary>
        public static bool Edit(Controls.ModuleItem module, bool addition, ScriptInstruction input, out ScriptInstruction output)
        {
            output = null;
            // Example: adding a MOVE_TO_POSITION in English gives "Add: " followed by the
            // localized identifier name.
            string title = GetString(addition ? ("Add", "Hinzufügen") : ("Edit", "Editieren")) + ": " + GetString(input.Identifier);
            if (input is InstructionMoveToPosition moveToPosition)
            {
                return new EditMoveToPosition(title).EditInstruction(moveToPosition, out output);
            }
            else if (input is InstructionMoveToPositionV5 moveToPositionV5)
            {
                return new EditMoveToPositionV5(title).EditInstruction(moveToPositionV5, out output);
            }
            else if (input is InstructionGripWorkpiece gripWorkpiece)
            {
                return new EditGripWorkpiece(title).EditInstruction(gripWorkpiece, out output);
            }
            else if (input is InstructionGripWorkpieceV5 gripWorkpieceV5)
            {
                return new EditGripWorkpieceV5(title).EditInstruction(gripWorkpieceV5, out output);
            }
            else if (input is InstructionJogToBlock jogToBlock)
            {
                return new EditJogToBlock(title).EditInstruction(jogToBlock, out output);
            }
            else if (input is InstructionJogToBlockV52 jogToBlockV52)
            {
                return new EditJogToBlockV52(title).EditInstruction(jogToBlockV52, out output);
            }
            else if (input is InstructionSetControlOutput setControlOutput)
            {
                return new EditSetControlOutput(title).EditInstruction(setControlOutput, out output);
            }
            else if (input is InstructionSetControlOutputV5 setControlOutputV5)
            {
                return new EditSetControlOutputV5(title).EditInstruction(setControlOutputV5, out output);
            }
            else if (input is InstructionWaitForStatus waitForStatus)
            {
                // Only the editors for status waits and numeric parameters receive the module. The
                // others need just the title.
                return new EditWaitForStatus(title, module).EditInstruction(waitForStatus, out output);
            }
            else if (input is InstructionSetNumericParameter setNumericParameter)
            {
                return new EditSetNumericParameter(title, module).EditInstruction(setNumericParameter, out output);
            }
            else if (input is InstructionAssertNumericParameter assertNumericParameter)
            {
                return new EditAssertNumericParameter(title, module).EditInstruction(assertNumericParameter, out output);
            }
            else if (input is InstructionGoToLine goToLine)
            {
                return new EditGoToLine(title).EditInstruction(goToLine, out output);
            }
            else if (input is InstructionPauseExecution pauseExecution)
            {
                return new EditPauseExecution(title).EditInstruction(pauseExecution, out output);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a new instance when the type must change for the module's version, or the same
        /// instance when it already fits. Status waits are always rebuilt.
        /// </summary>
        public static ScriptInstruction Convert(Controls.ModuleItem module, ScriptInstruction instruction)
        {
            bool isV5 = module.Summary.Version.Major >= 5;
            // Example: a module at version 5.1 has isV5 true and isV52 false. MoveToPosition
            // therefore becomes its V5 form, while JogToBlockV52 falls back to JogToBlock.
            bool isV52 = module.Summary.Version >= new Version(5, 2);
            if (instruction is InstructionMoveToPosition moveToPosition && isV5)
            {
                return new InstructionMoveToPositionV5(moveToPosition);
            }
            else if (instruction is InstructionMoveToPositionV5 moveToPositionV5 && !isV5)
            {
                return new InstructionMoveToPosition(moveToPositionV5);
            }
            else if (instruction is InstructionGripWorkpiece gripWorkpiece && isV5)
            {
                return new InstructionGripWorkpieceV5(gripWorkpiece);
            }
            else if (instruction is InstructionGripWorkpieceV5 gripWorkpieceV5 && !isV5)
            {
                // This direction passes the four values directly instead of using a copy
                // constructor.
                return new InstructionGripWorkpiece(gripWorkpieceV5.Force, gripWorkpieceV5.Position, gripWorkpieceV5.Velocity, gripWorkpieceV5.Outer);
            }
            else if (instruction is InstructionJogToBlock jogToBlock && isV52)
            {
                return new InstructionJogToBlockV52(jogToBlock);
            }
            else if (instruction is InstructionJogToBlockV52 jogToBlockV52 && !isV52)
            {
                return new InstructionJogToBlock(jogToBlockV52);
            }
            else if (instruction is InstructionSetControlOutput setControlOutput && isV5)
            {
                return new InstructionSetControlOutputV5(setControlOutput);
            }
            else if (instruction is InstructionSetControlOutputV5 setControlOutputV5 && !isV5)
            {
                return new InstructionSetControlOutput(setControlOutputV5);
            }
            else if (instruction is InstructionWaitForStatus waitForStatus)
            {
                // Every major version hits at least one block below, so the flags are always
                // filtered. Version 5 and above gets only the first block, 3 and 4 only the last,
                // 2 the last two, and 0 or 1 the last three.
                var flags = waitForStatus.Flags;
                if (module.Summary.Version.Major > 4)
                {
                    // Each AND clears the bits that are zero in the mask and keeps all the others.
                    flags &= (BksStatusFlags)0xFFFBFFFF;
                }
                if (module.Summary.Version.Major < 2)
                {
                    flags &= (BksStatusFlags)0xFFFFFEFF;
                    flags &= (BksStatusFlags)0xFFBFFFFF;
                }
                if (module.Summary.Version.Major < 3)
                {
                    flags &= (BksStatusFlags)0xFFFFFDFF;
                    flags &= (BksStatusFlags)0xDFFFFFFF;
                }
                if (module.Summary.Version.Major < 5)
                {
                    flags &= (BksStatusFlags)0xFFFFFF7F;
                }
                // Exact and Timeout are carried over unchanged.
                return new InstructionWaitForStatus(flags, waitForStatus.Exact, waitForStatus.Timeout);
            }
            else
            {
                return instruction;
            }
        }

        protected static string DoubleToString(double value)
        {
            // Only the exact extremes become keywords. TryStringToDouble maps them back, so they
            // survive a save and load.
            if (value == double.MaxValue)
            {
                return ScriptInstruction.KEY_MAX;
            }
            else if (value == double.MinValue)
            {
                return ScriptInstruction.KEY_MIN;
            }
            else
            {
                // Invariant culture keeps '.' as the decimal separator whatever the UI culture is,
                // matching the parse below.
                return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        protected static bool TryStringToDouble(string value, out double result)
        {
            // The value is trimmed and compared without regard to case, so " MAX " reads as
            // double.MaxValue.
            if (value.Trim().Equals(ScriptInstruction.KEY_MAX, StringComparison.InvariantCultureIgnoreCase))
            {
                result = double.MaxValue;
                return true;
            }
            else if (value.Trim().Equals(ScriptInstruction.KEY_MIN, StringComparison.InvariantCultureIgnoreCase))
            {
                result = double.MinValue;
                return true;
            }
            else
            {
                // Float allows surrounding whitespace, a sign, a decimal point and an exponent,
                // but no thousands separators. On failure, result is 0 and false is returned.
                return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }
        }

        protected static string BooleanToString(bool value)
        {
            if (value)
            {
                return ScriptInstruction.KEY_YES;
            }
            else
            {
                return ScriptInstruction.KEY_NO;
            }
        }

        protected static bool TryStringToBoolean(string value, out bool result)
        {
            if (value.Trim().Equals(ScriptInstruction.KEY_YES, StringComparison.InvariantCultureIgnoreCase))
            {
                result = true;
                return true;
            }
            else if (value.Trim().Equals(ScriptInstruction.KEY_NO, StringComparison.InvariantCultureIgnoreCase))
            {
                result = false;
                return true;
            }
            else
            {
                // Accepts "true" or "false" in any case. Anything else returns false, with result
                // false.
                return bool.TryParse(value, out result);
            }
        }
    }
}
