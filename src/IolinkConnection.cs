/*
 * Connection for IolinkPort ports that exposes at most one module, after checking the product name
 * read through the port.
 */
namespace Melbevex
{
	using System;
	using System.Collections.Generic;
	using Selvinex.BKS;
	using Selvinex.Common;
	using Selvinex.IO;
	
	
	public class IolinkConnection : InteractionEngineConnection
	{
		private IolinkConnection(IolinkPort port) : base(port) {
		}
		
		public static bool TryCreate(CommunicationPort port, out InteractionEngineConnection connection) {
			connection = null;
			// Only an IolinkPort is accepted; for any other port the out value stays null and
			// false is returned.
			if (port is IolinkPort iolinkPort) {
				connection = new IolinkConnection(iolinkPort);
			}
			return connection != null;
		}
		
		public override void Initialize() {
			if (!this.Port.Active) {
				this.Port.Open();
			}
		}
		
		public override void Deinitialize() {
			if (this.Port.Active) {
				this.Port.Close();
			}
		}
		
		public override (List<InteractionModule> Modules, List<WarningInfo> Warnings) Search() {
			var product = Strings.FromNullTerminated((this.Port as IolinkPort).Read(18, 0));
			// The name read from the port must start with one of these prefixes, ignoring case;
			// otherwise no modules come back and one warning names the product.
			if (!Array.Exists(new[] { "EGI", "EGU", "EGK", "SFP" }, i => product.StartsWith(i, StringComparison.InvariantCultureIgnoreCase))) {
				var noModules = new List<InteractionModule>();
				var unsupported = new List<WarningInfo>();
				unsupported.Add(new WarningInfo(Localizer.GetString(
					("The module '{0}' is not supported", "Das Modul '{0}' wird nicht unterstützt"), product)));
				return (noModules, unsupported);
			}
			var modules = new List<InteractionModule>();
			// A fixed identifier means the engine keeps the same module instance across searches.
			modules.Add(new BksModule(new IolinkSocket(this.Port as IolinkPort), "IOL"));
			var warnings = new List<WarningInfo>();
			return (modules, warnings);
		}
	}
}
