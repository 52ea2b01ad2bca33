using System.Collections.Generic;
using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.IO;

namespace Melbevex
{
    /// <summary>
    /// Connects an interaction engine to a module over a single Ethernet host. TryCreate accepts
    /// only a SingleEthernetPort.
    /// </summary>
    public class WebConnectionSingle : InteractionEngineConnection
    {
        private WebConnectionSingle(GenericEthernet port) : base(port)
        {
        }

        public static bool TryCreate(CommunicationPort port, out InteractionEngineConnection connection)
        {
            connection = null;
            SingleEthernetPort ethernetPort = port as SingleEthernetPort;
            if (ethernetPort != null)
                connection = new WebConnectionSingle(ethernetPort);
            return connection != null;
        }

        public override void Initialize()
        {
        }

        public override void Deinitialize()
        {
        }

        public override (List<InteractionModule>, List<WarningInfo>) Search()
        {
            // The module info from the port's host decides the outcome. A supported module gives a
            // one-element BksModuleWeb list with no warnings. An unsupported one gives an empty
            // list and a localized warning naming the module.
            var moduleInfo = WebSocket.RetrieveModuleInfo((Port as SingleEthernetPort).Host, 2000);
            if (moduleInfo.IsSupported)
                return (new List<InteractionModule>()
                {
                    new BksModuleWeb(Port as SingleEthernetPort, moduleInfo)
                }, new List<WarningInfo>());
            else
            {
                return (new List<InteractionModule>(), new List<WarningInfo>() {
                    new WarningInfo(Localizer.GetString(("The module '{0}' is not supported", "Das Modul '{0}' wird nicht unterstützt"), moduleInfo.ModuleName), new string[0])
                });
            }
        }
    }
}
