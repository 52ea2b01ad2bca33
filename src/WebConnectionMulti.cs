/*
 * Finds network modules for Ethernet ports that are not SingleEthernetPort, and checks whether the
 * Windows Firewall restricts this process. TryCreate builds an instance only for such a port.
 * Search first collects the discovered modules, turning unsupported ones into warnings and socket
 * failures into ErrorInfo exceptions. It then reads the firewall rules through COM. Initialize and
 * Deinitialize do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using Selvinex.Common;
using Selvinex.IO;

namespace Melbevex
{
    public class WebConnectionMulti : InteractionEngineConnection
    {
        private WebConnectionMulti(GenericEthernet port) : base(port)
        { }

        public static bool TryCreate(CommunicationPort port, out InteractionEngineConnection connection)
        {
            connection = null;
            // A SingleEthernetPort, or any port that is not a GenericEthernet, leaves connection
            // null, so the method returns false.
            if (port is GenericEthernet ethernetPort && !(port is SingleEthernetPort))
                connection = new WebConnectionMulti(ethernetPort);
            return connection != null;
        }

        public override void Initialize()
        { }

        public override void Deinitialize()
        { }

        public override (List<InteractionModule> Modules, List<WarningInfo> Warnings) Search()
        {
            List<InteractionModule> interactionModules = new List<InteractionModule>();
            List<WarningInfo> warnings = new List<WarningInfo>();
            LocalizerText text = ("An error with the code {0} occurred during network access!", "Beim Netzwerkzugriff ist ein Fehler mit dem Code {0} aufgetreten!");
            try
            {
                foreach (HmsHicpModuleInfo hmsHicpModuleInfo in HmsHicp.FindModules())
                {
                    if (hmsHicpModuleInfo.IsSupported)
                        interactionModules.Add(new BksModuleWeb(Port as GenericEthernet, hmsHicpModuleInfo));
                    else
                        warnings.Add(new WarningInfo(Localizer.GetString(("The module '{0}' is not supported", "Das Modul '{0}' wird nicht unterstützt"), hmsHicpModuleInfo.ModuleName)));
                }
            }
            catch (SocketException ex) when (ex.ErrorCode == (int)SocketError.InvalidArgument)
            {
                // This filtered clause must stay ahead of the general SocketException clause, or
                // it would never run. For InvalidArgument it gives hints about access rights and
                // the network drive instead of wrapping the exception.
                throw new ErrorInfo(Localizer.GetString(text, ex.ErrorCode), Localizer.GetString(("Does the application lack access rights to the Ethernet interface?", "Fehlen der Applikation Zugriffsrechte bei der Ethernet-Schnittstelle?"))
                    , Localizer.GetString(("Was the application started directly from the network drive?", "Wurde die Applikation direkt vom Netzlaufwerk gestartet?")));
            }
            catch (SocketException ex)
            {
                // Any other socket error keeps the original exception inside the ErrorInfo.
                throw new ErrorInfo(Localizer.GetString(text, ex.ErrorCode), ex);
            }
            int profiles = 0;
            // https://docs.microsoft.com/en-us/windows/win32/api/netfw/nn-netfw-inetfwpolicy2
            dynamic fwPolicy2 = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            // The COM rule collection is read late-bound through dynamic, and the first matching
            // rule wins because of the break.
            foreach (var rule in fwPolicy2.Rules)
            {
                // A rule matches when its application path equals this process's path, ignoring
                // case, and it is a UDP rule with direction 1 (inbound) and action 1 (allow).
                if (rule != null && rule.ApplicationName != null && rule.ApplicationName.Equals(Environment.ProcessPath, StringComparison.InvariantCultureIgnoreCase)
                    && rule.Protocol == (int)ProtocolType.Udp && rule.Direction == 1 && rule.Action == 1)
                {
                    profiles = (int)rule.Profiles;
                    break;
                }
            }
            // Profiles is a bit mask: domain 1 + private 2 + public 4. A rule for all profiles may
            // hold more bits; one that lacks any of the three, or 0 when no rule matched, gives the
            // firewall warning.
            if ((profiles & 7) != 7)
                warnings.Add(new WarningInfo(Localizer.GetString(("The application is restricted by the Windows Firewall", "Die Anwendung ist durch die Windows-Firewall eingeschränkt"))));
            // The firewall warning is returned alongside any modules found; it does not suppress
            // them.
            return (interactionModules, warnings);
        }
    }
}
