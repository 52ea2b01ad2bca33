/*
 * Links the interaction engine to Ethernet ports and finds modules on them. TryCreate builds a
 * connection only for GenericEthernet ports. Search queries either one fixed address from the
 * start options or HmsHicp.FindModules, turns socket failures into localized ErrorInfo messages,
 * and yields a BksModuleWeb for each module with a known name prefix.
 */
using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.IO;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Melbevex
{
    public class WebConnection : InteractionEngineConnection
    {
        private WebConnection(GenericEthernet port)
            : base(port) { }

        /// <summary>
        /// A null port or any non-GenericEthernet port fails the type test, leaving connection null
        /// and returning false.
        /// </summary>
        public static bool TryCreate(CommunicationPort port, out InteractionEngineConnection connection)
        {
            connection = null;

            if (port is GenericEthernet)
            {
                connection = new WebConnection(port as GenericEthernet);
            }

            return connection != null;
        }

        public override void Initialize() { }
        public override void Deinitialize() { }

        public override IEnumerable<InteractionModule> Search()
        {
            var networkError = (LocalizerText)("An error with the code {0} occurred during network access!", "Beim Netzwerkzugriff ist ein Fehler mit dem Code {0} aufgetreten!");

            HmsHicpModuleInfo[] modulesInfo;

            try
            {
                // When the ip option parses, only that address is queried, so the array holds
                // exactly one module info.
                if (App.Options.GetFixedIp(out var ip))
                    modulesInfo = new HmsHicpModuleInfo[] { WebSocket.RetrieveModuleInfo(ip, 2000) };
                else
                    modulesInfo = HmsHicp.FindModules();
            }
            catch (SocketException ex) when (ex.ErrorCode == (int)SocketError.InvalidArgument)
            {
                // InvalidArgument gets two localized hints, about access rights and starting from
                // a network drive; the exception filter leaves every other socket error to the
                // general handler below.
                throw new ErrorInfo(Localizer.GetString(networkError, ex.ErrorCode),
                                    Localizer.GetString((LocalizerText)("Does the application lack access rights to the Ethernet interface?", "Fehlen der Applikation Zugriffsrechte bei der Ethernet-Schnittstelle?")),
                                    Localizer.GetString((LocalizerText)("Was the application started directly from the network drive?", "Wurde die Applikation direkt vom Netzlaufwerk gestartet?")));
            }
            catch (SocketException ex)
            {
                throw new ErrorInfo(Localizer.GetString(networkError, ex.ErrorCode), ex);
            }

            // Search is an iterator, so the lookup and its error handling run only when the result
            // is first enumerated, not when Search is called.
            foreach (var moduleInfo in modulesInfo)
            {
                if (moduleInfo.ModuleName.StartsWith("EGI")
                 || moduleInfo.ModuleName.StartsWith("EGU")
                 || moduleInfo.ModuleName.StartsWith("EGK")
                 || moduleInfo.ModuleName.StartsWith("SFP")
                 || moduleInfo.ModuleName.StartsWith("Anybus CompactCom 40 Common Ethernet"))
                {
                    yield return new BksModuleWeb(Port as GenericEthernet, moduleInfo);
                }
            }
        }
    }
}
