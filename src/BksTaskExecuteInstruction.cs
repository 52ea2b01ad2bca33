/*
 * Wraps one script instruction as a module task: it runs the instruction against the task's socket
 * and passes each line of text the instruction yields on as a task message.
 */
using System;
using static Selvinex.Common.Localizer;
using Melbevex.Scripting;
using Selvinex.BKS;

namespace Melbevex
{
    public class BksTaskExecuteInstruction : BksTask
    {
        /// <summary>
        /// The instruction is echoed at start only while IsNeverExecuted is true; otherwise the
        /// start message is empty.
        /// </summary>
        protected override string StartMessage
            => Instruction.IsNeverExecuted ? GetString("Instruction = {0}", "Anweisung = {0}", Instruction) : String.Empty;

        protected override string FailMessage
            => GetString("The instruction '{0}' is failed!", "Die Anweisung '{0}' ist fehlgeschlagen!", GetString(Instruction.Identifier));

        public ScriptInstruction Instruction { get; private set; }

        public BksTaskExecuteInstruction(Controls.ModuleItem item, ScriptInstruction instruction) : base(item)
        {
            Instruction = instruction;
            // Reset is called once here, at construction, before the task ever calls Execute on
            // the instruction.
            Instruction.Reset();
        }

        protected override void ExecuteTaskWithSocket(BksSocket socket)
            => Instruction.Execute(socket).ForEach((i) => Message(i));
    }
}
