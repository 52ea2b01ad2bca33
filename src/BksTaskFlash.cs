/*
 * Flashes a TI firmware image into a module and can then run a zero vector search.
 * ExecuteTaskWithSocket stops the drive and picks a transport by socket type: CAN for service
 * sockets, a file upload for web sockets, and the flow protocol for RTU sockets. It then
 * reconnects and checks the module's warning status and reported version against the firmware
 * build. The CAN and RTU paths share ActivateFlashMode, which identifies and checks the processor,
 * and FlashFirmware, which erases every sector and programs each section. The web path instead
 * relies on OnEvent, subscribed only during the upload, to map FTP progress onto the first half of
 * the progress bar.
 */
using System;
using System.Threading;
using static Selvinex.Common.Localizer;
using Selvinex.Common;
using Selvinex.IO;
using Selvinex.Flash;
using Selvinex.BKS;

namespace Melbevex
{
    public class BksTaskFlash : BksTask, IListener
    {
        protected override string StartMessage
            => GetString("Firmware flash is started...", "Firmware Flash ist gestartet...");

        protected override string FinishMessage
            => GetString("Firmware flash is finished", "Firmware Flash ist beendet");
            
        protected override string FailMessage
            => GetString("Firmware flash is failed!", "Firmware Flash ist fehlgeschlagen!");

        /// <summary>
        /// Supplies the sections, the raw data and the build fields; after flashing, the build's
        /// VersionString is compared with the version the module reports.
        /// </summary>
        private readonly TiFirmware firmware;
        /// <summary>
        /// When true, a zero vector search and a short out-and-back move run after the flash has
        /// been verified.
        /// </summary>
        private readonly bool zvs;

        public BksTaskFlash(Controls.ModuleItem item, TiFirmware firmware, bool zvs) : base(item)
        {
            this.firmware = firmware;
            this.zvs = zvs;
        }

        protected override void ExecuteTaskWithSocket(BksSocket socket)
        {
            Progress(0);
            Message(GetString("Selected firmware = {0} V.{1}, {2}, {3} {4}", "Ausgewählte Firmware = {0} V.{1}, {2}, {3} {4}", firmware.Build.SoftwareType, firmware.Build.VersionString, firmware.Build.SupportedHardware, firmware.Build.CompileDate, firmware.Build.CompileTime));
            Message(GetString("Preparing flash process...", "Flash-Vorgang wird vorbereitet..."));

            // Authority is taken and FastStop is sent before any transport-specific flashing
            // begins.
            socket.SetAuthority();
            socket.SendCommand(BksCommandCode.FastStop);

            if (socket is ServiceSocket serviceSocket)
                FlashService(serviceSocket);
            else if (socket is WebSocket webSocket)
                FlashWeb(webSocket);
            else if (socket is RtuSocket rtuSocket)
                FlashRtu(rtuSocket);
            else
                throw new NotSupportedException();

            // After any transport, the connection is re-established and the metadata reread before
            // the status and version checks.
            socket.EnsureConnection();
            socket.ReadMetadata();

            if (socket.ReadStatus().WarningCode == BksErrorCode.WRN_FLASH_FAILED)
                throw new ErrorInfo(GetString("The module reports the warning {0}!", "Das Modul meldet die Warnung {0}!", BksErrorCode.WRN_FLASH_FAILED), GetString("Please try to repeat the flash process", "Bitte versuchen den Flash-Vorgang zu wiederholen"));

            // The version check is skipped for modules that do not expose sw_version_txt.
            if (socket.HasParameter(BksParameterCode.sw_version_txt) && socket.ReadParameter(BksParameterCode.sw_version_txt).GetText() != firmware.Build.VersionString)
                throw new ErrorInfo(GetString("The desired firmware was not set by the module!", "Die gewünschte Firmware wurde vom Modul nicht übernommen!"));

            if (zvs)
            {
                Message(GetString("Detecting zero vector offset...", "Nullvektor-Offset wird ermittelt..."));
                socket.SetAuthority();
                // Switches to SERVICE for the test; the finally block below restores OPERATOR and
                // sends FastStop even when a step throws.
                socket.ChangeUser(BksUserLevel.SERVICE, Strings.FromNullTerminated(Bytes.FromString("SERVICE_PASSWORD_HEX")));

                try
                {
                    socket.SetOperational();
                    socket.ExecuteZeroVectorSearch();
                    // The move goes 3 away from the minimum when the axis is near it. For example,
                    // actual 1.5 and min 0 give 1.5 < 3, so the distance is +3; actual 10 and min
                    // 0 give -3.
                    double distance = ((socket.ReadParameter(BksParameterCode.actual_pos).GetValue() - socket.ReadParameter(BksParameterCode.min_pos).GetValue()) < 3) ? 3 : -3;
                    double velocity = socket.ReadParameter(BksParameterCode.min_vel).GetValue();
                    socket.ExecutePositioning(distance, velocity, true, false, 3000);
                    // The second move reverses the first, so the axis ends where the search left
                    // it.
                    socket.ExecutePositioning(-distance, velocity, true, false, 3000);
                }
                finally
                {
                    // Restores the OPERATOR level and stops the drive whether or not the test
                    // succeeded.
                    socket.ChangeUser(BksUserLevel.OPERATOR, new String('0', 8));
                    socket.SendCommand(BksCommandCode.FastStop);
                }
            }
        }

        /// <summary>
        /// CAN path: writes start_fw_flash = 1, then runs the CAN flash protocol on the port, using
        /// the service connection's flash output and input IDs.
        /// </summary>
        private void FlashService(ServiceSocket socket)
        {
            socket.WriteParameter(BksParameterCode.start_fw_flash, 1d);
            Thread.Sleep(1000);

            FlashProtocol flash = new CanFlash(socket.Port as CanPort, (int)ServiceConnection.FLASH_ID_DATA_OUTPUT, (int)ServiceConnection.FLASH_ID_DATA_INPUT);

            Progress(5);
            Message(GetString("Activating flash mode...", "Flash-Modus wird aktiviert..."));
            Thread.Sleep(1000);

            ushort type = ActivateFlashMode(flash);

            Progress(10);
            Message(GetString("Erasing flash memory...", "Flash-Speicher wird gelöscht..."));
            Thread.Sleep(1000);

            FlashFirmware(flash, type);

            // For two seconds after programming, incoming frames are dropped every 100 ms, so
            // leftover traffic from the flash exchange is not read by later socket calls.
            DateTime timeout = DateTime.Now.AddSeconds(2);

            do
            {
                Thread.Sleep(100);
                socket.DropIncoming();
            }
            while (timeout > DateTime.Now);
        }

        /// <summary>
        /// Web path: the task listens to the port only while uploading; the finally block
        /// unsubscribes even if the upload throws.
        /// </summary>
        private void FlashWeb(WebSocket socket)
        {
            socket.Port.Subscribe(this);

            try
            {
                Message(GetString("Transferring firmware...", "Firmware wird übertragen..."));
                socket.UploadFile("firmware.bin", firmware.Data);
                Message(GetString("Flashing firmware...", "Firmware wird übernommen..."));
                socket.WriteParameter(BksParameterCode.start_fw_flash, 2d);

                // No completion is polled here: the loop waits 50 × 500 ms = 25 s while moving
                // progress from 51 to 100.
                for (int i = 1; i <= 50; i++)
                {
                    Thread.Sleep(500);
                    Progress(50 + i);
                }
            }
            finally
            {
                socket.Port.Unsubscribe(this);
            }
        }

        private void FlashRtu(RtuSocket socket)
        {
            // Any slave ID found on the Modbus port other than this socket's own is another module
            // on the bus, and each one is listed in the refusal.
            byte[] attached = Array.FindAll<byte>(RtuConnection.FindAvailableSlaves(socket.Port as RtuModbus), (i) => (i != socket.Slave));

            if (attached.Length != 0)
            {
                ErrorInfo failure = new ErrorInfo(GetString("Only one module may communicate via Modbus during the flash process!", "Während des Flash-Vorgangs darf nur ein Modul über Modbus kommunizieren!"));

                foreach (byte id in attached)
                    failure.AddNotice(GetString("Please switch off the slave {0} first.", "Bitte zuerst den Slave {0} ausschalten.", id));

                throw failure;
            }

            socket.WriteParameter(BksParameterCode.start_fw_flash, 5d);
            Thread.Sleep(1000);

            // The flow flash protocol runs on the same port, cast to FlowPort.
            FlashProtocol flash = new FlowFlash(socket.Port as FlowPort);

            Progress(5);
            Message(GetString("Activating flash mode...", "Flash-Modus wird aktiviert..."));
            Thread.Sleep(1000);

            ushort type = ActivateFlashMode(flash);

            Progress(10);
            Message(GetString("Erasing flash memory...", "Flash-Speicher wird gelöscht..."));
            Thread.Sleep(1000);

            FlashFirmware(flash, type);
            // Waits two seconds after leaving flash mode before the caller reconnects.
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Validates the CPU before anything is erased. A missing reply and a failed request give
        /// separate errors, the processor is checked for flash size, and the build address and
        /// block are read. Returns branchId, which FlashFirmware uses as the processor type for the
        /// sector count.
        /// </summary>
        private ushort ActivateFlashMode(FlashProtocol flash)
        {
            FlashProtocolCommandResult commandResult = flash.GetCpuType(out ushort branchId, out ushort cpuId);
            LocalizerText rerunInfo = ("Please restart the module and try again", "Bitte das Modul neu starten und nochmal versuchen");

            if (!commandResult.HasFlag(FlashProtocolCommandResult.FeedbackReceipt))
                throw new ErrorInfo(GetString("Failed to activate the flash mode!", "Den Flash-Modus zu aktivieren ist fehlgeschlagen!"), GetString(rerunInfo));

            if (!commandResult.HasFlag(FlashProtocolCommandResult.RequestSuccess))
                throw new ErrorInfo(GetString("Failed to identify the processor!", "Den Prozessor zu identifizieren ist fehlgeschlagen!"), GetString(rerunInfo));

            // A module whose processor has less flash than the firmware's target processor is
            // rejected; equal or larger flash passes.
            if (new TiProcessor(branchId).GetFlashSize() < new TiProcessor(firmware.Processor.Type).GetFlashSize())
                throw new ErrorInfo(GetString("The firmware is not suitable for the processor '{0}'!", "Die Firmware ist für den Prozessor '{0}' nicht geeignet!", new TiProcessor(branchId)));

            if (!flash.GetBuildAddress(out uint address).HasFlag(FlashProtocolCommandResult.RequestSuccess))
                throw new ErrorInfo(GetString("Failed to read the address of the build information from the module!", "Die Adresse der Build-Information vom Modul zu lesen ist fehlgeschlagen!"), GetString(rerunInfo));

            // The length is counted in ushort units: (4 + 232 + 4) / 2 = 120 words.
            if (!flash.GetMemory(address, (ushort)(("IBoE".Length + 232 + "IBoE".Length) / sizeof(ushort)), out byte[] memory).HasFlag(FlashProtocolCommandResult.RequestSuccess))
                throw new ErrorInfo(GetString("Failed to read the flash memory at 0x{0:X6}!", "Den Flash-Speicher ab 0x{0:X6} zu lesen ist fehlgeschlagen!", address), GetString(rerunInfo));

            // A missing build block only produces a message; flashing goes on.
            if (FirmwareBuildInfo.Find(memory, 0, memory.Length, out FirmwareBuildInfo info) == false)
                Message(GetString("The build information is not found in the flash memory!", "Die Build-Information ist im Flash-Speicher nicht gefunden!"));

            return branchId;
        }

        private void FlashFirmware(FlashProtocol flash, ushort type)
        {
            uint mask = 0;

            // Builds one bit per sector; for example, 4 sectors give 0b1111 = 0xF, so Erase clears
            // every sector.
            for (int i = 0; i < new TiProcessor(type).GetNumberOfSectors(); i++)
            {
                mask |= (1U << i);
            }

            if (!flash.Erase(mask).HasFlag(FlashProtocolCommandResult.FlashSuccess))
                throw new ErrorInfo(GetString("Failed to erase the flash memory!", "Den Flash-Speicher zu löschen ist fehlgeschlagen!"));

            // size starts at 1 and is passed by ref, so each Program call sees the value the
            // previous call left.
            ushort size = 1;
            int written = 0; // This variable can be used for the progress bar

            foreach (TiFirmwareSection section in firmware.Sections)
            {
                // Progress is reported before each section is written: with firmware.Length 1000
                // and a first section of 250, it shows 10 + 90·250/1000 = 32.
                Progress(10 + (90 * (written += section.Length) / firmware.Length));
                Message(GetString("Writing flash memory at 0x{0:X6} with {1} bytes...", "Flash-Speicher ab 0x{0:X6} wird mit {1} Bytes beschrieben...", section.Address, section.Length / sizeof(ushort)));

                if (!flash.Program((uint)section.Address, firmware.Data, section.Offset, section.Length, ref size).HasFlag(FlashProtocolCommandResult.FlashSuccess))
                    throw new ErrorInfo(GetString("Failed to write the flash memory!", "Den Flash-Speicher zu beschreiben ist fehlgeschlagen!"));
            }

            Progress(100);
            Message(GetString("Leaving flash mode...", "Flash-Modus wird verlassen..."));
            Thread.Sleep(1000);

            if (!flash.Abort().HasFlag(FlashProtocolCommandResult.HeaderFailure))
                throw new ErrorInfo(GetString("Failed to leave the flash mode!", "Den Flash-Modus zu verlassen ist fehlgeschlagen!"));
        }

        /// <summary>
        /// Maps FTP upload progress onto 0–50; for example, 80 becomes 40, which leaves 51–100 for
        /// the wait loop in FlashWeb.
        /// </summary>
        public void OnEvent(TimeEvent e)
        {
            if (e is FtpUploadProgressEvent upload)
                Progress(upload.Progress / 2);
        }
    }
}
