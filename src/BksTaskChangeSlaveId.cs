/*
 * Changes a module's Modbus slave ID through an RTU socket, then checks the change by probing the
 * old address. It writes the new ID and waits a second. It then tries to read the same parameter
 * through the socket, which still addresses the previous slave. Exceptions from both the write and
 * the read are swallowed, so a missing reply is taken as success, while any reply means the module
 * kept its old ID.
 */
using System;
using System.Threading;
using static Selvinex.Common.Localizer;
using Selvinex.Common;
using Selvinex.IO;
using Selvinex.BKS;

namespace Melbevex
{
    public class BksTaskChangeSlaveId : BksTask
    {
        protected override string FinishMessage
            => GetString("The slave ID is changed to {0}", "Die Slave-ID ist zu {0} geändert", id);

        protected override string FailMessage
            => GetString("Failed to change the slave ID!", "Die Slave-ID zu ändern ist fehlgeschlagen!");

        private readonly byte id;

        public BksTaskChangeSlaveId(Controls.ModuleItem item, byte id) : base(item)
        {
            this.id = id;
        }

        protected override void ExecuteTaskWithSocket(BksSocket socket)
        {
            Progress(0);
            Message(GetString("Changing the slave ID...", "Die Slave-ID wird geändert..."));

            // Rejects a request for the ID the socket already addresses, because the later probe
            // of that address would answer and report a false failure.
            if (id == (socket as RtuSocket).Slave)
                throw new ErrorInfo(GetString("The desired slave ID {0} is already the current one!", "Die gewünschte Slave-ID {0} ist bereits die aktuelle!", id));

            try { socket.WriteParameter(BksParameterCode.slave_id, id); }
            catch { }

            // Gives the module one second to apply the new ID before the old address is probed.
            Thread.Sleep(1000);
            Progress(50);

            AdiParameter responded = null;

            try { responded = socket.ReadParameter(BksParameterCode.slave_id); }
            catch { }

            // A null result means the read threw or got no answer on the old ID, which counts as
            // success; any parameter returned means the old ID is still live.
            if (responded != null)
                throw new ErrorInfo(GetString("The previous slave ID {0} is still valid!", "Die bisherige Slave-ID {0} gilt weiterhin!", (socket as RtuSocket).Slave));
        }
    }
}
