/*
 * Reads 128 debug message slots from the module and writes them to a text file. Slots are read
 * from 127 down to 0: each slot is requested by writing its index to dbg_msg_req, then read from
 * dbg_msg_buffer. Every slot's raw bytes are logged as hex. The text after a 14-byte timestamp is
 * split into lines at CR or LF, with partial lines carried across slots. A TIMESTAMP marker is
 * added whenever the timestamp changes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using static Selvinex.Common.Localizer;
using Selvinex.Common;
using Selvinex.BKS;

namespace Melbevex
{
    public class BksTaskStoreDebug : BksTask
    {
        protected override string StartMessage
            => GetString("Reading debug messages...", "Debug-Meldungen werden ausgelesen...");

        protected override string FinishMessage
            => GetString("Debug messages are stored", "Debug-Meldungen sind gespeichert");

        protected override string CancelMessage
            => GetString("Storing of debug messages is canceled!", "Speicherung von Debug-Meldungen ist abgebrochen!");

        protected override string FailMessage
            => GetString("Failed to store debug messages!", "Debug-Meldungen zu speichern ist fehlgeschlagen!");

        private readonly String file;

        public BksTaskStoreDebug(Controls.ModuleItem item, String file) : base(item)
        {
            this.file = file;
        }

        protected override void ExecuteTaskWithSocket(BksSocket socket)
        {
            socket.SetAuthority();

            List<String> messages = new List<String>();
            String line = String.Empty;
            String previousTime = String.Empty;

            const int numberOfSlots = 128;

            for (int i = numberOfSlots - 1; i >= 0; i--)
            {
                AssertExecution();
                socket.WriteParameter(BksParameterCode.dbg_msg_req, i);
                // 100 ms gives the module time to fill dbg_msg_buffer for the requested slot
                // before it is read.
                System.Threading.Thread.Sleep(100);
                AdiParameter debugMessage = socket.ReadParameter(BksParameterCode.dbg_msg_buffer);
                // The hex dump is taken before any byte swap, so it shows the bytes exactly as
                // read.
                messages.Add(String.Format("SLOT {0:D3}: {1}", i, BitConverter.ToString(debugMessage.Data)));

                // On modules without Intel little endian, byte pairs are swapped so the ASCII text
                // reads in order.
                if (socket.HasIntelLittleEndian == false)
                    debugMessage.Data = Bytes.SwapPairs(debugMessage.Data);

                // The first 14 bytes hold the timestamp, cut at the first null and trimmed.
                String time = Strings.FromNullTerminated(debugMessage.Data, 0, 14).Trim();

                // A new timestamp first flushes the pending partial line under the previous time,
                // then logs the change; for example, the first slot logs "TIMESTAMP: '' ->
                // '<time>'".
                if (time != previousTime)
                {
                    if (String.IsNullOrWhiteSpace(line) == false)
                        messages.Add(previousTime + " " + line.Trim());

                    messages.Add("TIMESTAMP: '" + previousTime + "' -> '" + time + "'");
                    line = String.Empty;
                }

                // Slots with an empty timestamp add no text, but they still take part in the
                // timestamp change check.
                if (time.Length > 0)
                {
                    for (int j = 14; j < debugMessage.Data.Length; j++)
                    {
                        // CR and LF end a line; any other byte below 0x20 becomes a space so the
                        // text stays printable.
                        if (debugMessage.Data[j] == 0x0D || debugMessage.Data[j] == 0x0A)
                        {
                            if (String.IsNullOrWhiteSpace(line) == false)
                                messages.Add(time + " " + line.Trim());

                            line = String.Empty;
                        }
                        else
                            line += (Char)(debugMessage.Data[j] < 0x20 ? 0x20 : debugMessage.Data[j]);
                    }
                }

                previousTime = time;
                // For example, i = 127 gives 1·100/128 = 0 in integer division, and i = 0 gives
                // 100.
                Progress((numberOfSlots - i) * 100 / numberOfSlots); // This is the progress bar
            }

            // Flushes text left after the last slot that never ended with CR or LF.
            if (String.IsNullOrWhiteSpace(line) == false)
                messages.Add(previousTime + " " + line.Trim());

            Message(GetString("Output file: {0}", "Ausgabedatei: {0}", file));

            File.WriteAllLines(file, messages);
        }
    }
}
