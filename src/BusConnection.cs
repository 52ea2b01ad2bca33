/*
 * Adapts a cyclic bus port for the interaction engine. TryCreate accepts only a CyclicPort.
 * Initialize and Deinitialize open or close the port only when its Active state needs it. Search
 * makes a BksModule for each slave with 16-byte input and output and vendor 707, keeping only
 * those that pass a connection check.
 */
using System;
using System.Collections.Generic;
using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.IO;

namespace Melbevex
{
    public class BusConnection : InteractionEngineConnection
    {
        /// <summary>
        /// Private, so instances come only from TryCreate, which ensures that the port is a
        /// CyclicPort.
        /// </summary>
        private BusConnection(CyclicPort port) : base(port) { }

        public static Boolean TryCreate(CommunicationPort port, out InteractionEngineConnection connection)
        {
            connection = null;

            if (port is CyclicPort bus)
                connection = new BusConnection(bus);

            return connection != null;
        }

        public override void Initialize()
        {
            if (Port.Active == false)
                Port.Open();
        }

        public override void Deinitialize()
        {
            if (Port.Active == true)
                Port.Close();
        }

        public override (List<InteractionModule>, List<WarningInfo>) Search()
        {
            List<InteractionModule> modules = new List<InteractionModule>();

            foreach (CyclicPortSlave slave in Array.FindAll((Port as CyclicPort).Slaves, (i) => (i.OutputLength == 16 && i.InputLength == 16 && i.Vendor == 707)))
            {
                BksModule module = new BksModule(new BusSocket(Port as CyclicPort, slave), slave.Name);

                // A slave that fails EnsureConnection(0) is skipped without any warning being
                // recorded.
                try { module.Socket.EnsureConnection(0); }
                catch { continue; }

                modules.Add(module);
            }

            // The warning list returned here is always empty.
            return (modules, new List<WarningInfo>());
        }
    }
}
