/*
 * Collects the communication ports available on this machine into Result and reports progress
 * through Message. Each vendor scan runs in its own try block, so one that throws adds nothing and
 * the rest still run. CAN ports are created at 1000 kBaud.
 */
namespace Melbevex
{
	using System;
	using System.Collections.Generic;
	using Selvinex.Common;
	using Selvinex.IO;


	public class PortScan : TaskThread
	{
		public List<CommunicationPort> Result { get; private set; }
		
		/// <summary>
		/// Result starts empty and is filled only by ExecuteTask.
		/// </summary>
		public PortScan() : base(MainWindow.Current) {
			this.Result = new List<CommunicationPort>();
		}

		protected override void ExecuteTask() {
			this.Message(Localizer.GetString(
				("Searching for available communication interfaces...", "Suche nach verfügbaren Kommunikationsschnittstellen...")));
			try {
				Array.ForEach(EsdCanScan.GetAvailable(), i => this.Result.Add(new EsdCan(i, CanPortBaudRate.KBaud1000)));
			}
			catch (Exception) {
			}
			try {
				Array.ForEach(VectorCanScan.GetAvailable(), i => this.Result.Add(new VectorCan(i, CanPortBaudRate.KBaud1000)));
			}
			catch (Exception) {
			}
			try {
				Array.ForEach(PeakCanScan.GetAvailable(), i => this.Result.Add(new PeakCan(i, CanPortBaudRate.KBaud1000)));
			}
			catch (Exception) {
			}
			try {
				Array.ForEach(IxxatCanScan.GetAvailable(), i => this.Result.Add(new IxxatCan(i, CanPortBaudRate.KBaud1000)));
			}
			catch (Exception) {
			}
			try {
				Array.ForEach(IxxatSimplyCanScan.GetAvailable(), i => this.Result.Add(new IxxatSimplyCan(i, CanPortBaudRate.KBaud1000)));
			}
			catch (Exception) {
			}
			try {
				Array.ForEach(SoftingCanScan.GetAvailable(), i => this.Result.Add(new SoftingCan(i, CanPortBaudRate.KBaud1000)));
			}
			catch (Exception) {
			}
			try {
				Array.ForEach(HilscherProfinetScan.GetAvailable(), i => this.Result.Add(new HilscherProfinet(i)));
			}
			catch (Exception) {
			}
			try {
				Array.ForEach(HilscherEthernetipScan.GetAvailable(), i => this.Result.Add(new HilscherEthernetip(i)));
			}
			catch (Exception) {
			}
			try {
				Array.ForEach(HilscherEthercatScan.GetAvailable(), i => this.Result.Add(new HilscherEthercat(i)));
			}
			catch (Exception) {
			}
			try {
				Array.ForEach(TmgIolinkScan.GetAvailable(), i => this.Result.Add(new TmgIolink(i)));
			}
			catch (Exception) {
			}
			// Generic Ethernet availability adds two entries: the generic port and a
			// SingleEthernetSelection entry.
			if (GenericEthernet.IsAvailable()) {
				this.Result.Add(new GenericEthernet());
				this.Result.Add(new SingleEthernetSelection());
			}
			// All available RTU ports share one ModbusRtuSelection entry.
			if (ModbusRtuSelection.IsAvailable(out var ports)) {
				this.Result.Add(new ModbusRtuSelection(ports));
			}
			// Each found port is reported as type, vendor and channel; with none found, a single
			// message says so.
			if (this.Result.Count > 0) {
				this.Result.ForEach(i => this.Message(Localizer.GetString(($"Found: {i.Type} {i.Vendor} {i.Channel}", $"Gefunden: {i.Type} {i.Vendor} {i.Channel}"))));
			}
			else {
				this.Message(Localizer.GetString(("None found", "Keine gefunden")));
			}
		}
	}
}
