/*
 * Defines what InteractionEngine needs from a port: Initialize before its loop, Search on each
 * requested search, and Deinitialize once the loop ends.
 */
namespace Melbevex
{
	using System.Collections.Generic;
	using Selvinex.Common;
	using Selvinex.IO;


	public abstract class InteractionEngineConnection
	{
		public CommunicationPort Port { get; private set; }
		
		protected InteractionEngineConnection(CommunicationPort port) {
			this.Port = port;
		}
		
		public abstract void Initialize();
		
		public abstract void Deinitialize();
		
		public abstract (List<InteractionModule> Modules, List<WarningInfo> Warnings) Search();
	}
}
