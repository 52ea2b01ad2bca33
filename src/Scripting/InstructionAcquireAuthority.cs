/*
 * A script step with no settings that acquires control authority on the module through its socket.
 */
using Selvinex.BKS;
using System.Collections.Generic;

namespace Melbevex.Scripting
{
    public class InstructionAcquireAuthority : ScriptInstruction
    {
        public InstructionAcquireAuthority() : base(ScriptInstructionIdentifier.ACQUIRE_AUTHORITY) { }

        internal override IEnumerable<(string Key, string Value)> GetSettings()
        {
            return new (string key, string val)[0];
        }

        protected override void ExecuteCustom(BksSocket socket, ref uint delay, ref List<string> messages)
        {
            // The delay and the message list are left unchanged.
            socket.SetAuthority();
        }
    }
}
