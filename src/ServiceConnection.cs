/*
 * Talks to a device over a CAN port using a DBC signal database. Initialize loads the signals,
 * opens the port with acceptance filters covering every identifier the device sends, and prepares
 * the filtered signal lists and frame queue. Search waits for bus traffic and sends one probe
 * frame. The first recognized reply decides whether it returns a single service module or a
 * warning about the older protocol. Initialize must run before Search, because Search reads the
 * signal arrays that Initialize fills.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Linq;
using System.Reflection;
using System.IO;

using Selvinex.Common;
using Selvinex.IO;
using Selvinex.BKS;

namespace Melbevex
{
  public class ServiceConnection : InteractionEngineConnection
  {
    public const uint FLASH_ID_DATA_INPUT  = 0x701u;
    public const uint FLASH_ID_DATA_OUTPUT = 0x501u;

    public const uint FRAME_ID_TEXT_INPUT           = 0x101u;
    /// <summary>
    /// These shifted constants evaluate to 0x404, 0x420 and 0x206.
    /// </summary>
    public const uint FRAME_ID_PARAMETER_CONFIRMATION = 514u << 1;
    public const uint FRAME_ID_PARAMETER_INFO       = 528u << 1;
    public const uint FRAME_ID_PARAMETER_DATA       = 0x421u;
    public const uint FRAME_ID_PARAMETER_CHANGE     = 259u << 1;

    public DbcSignal[] DbcInputs { get; private set; }
    public DbcSignal[] DbcOutputs { get; private set; }

    public DbcSignal[] inputSignals;
    public DbcSignal[] outputSignals;

    public ConcurrentQueue<CanFrame> FrameBuffer { get; private set; }

    private ServiceConnection(CanPort port) : base(port) { }

    public static bool TryCreate(CommunicationPort port, out InteractionEngineConnection connection)
    {
      connection = null;

      if (port is CanPort canPort)
      {
        connection = new ServiceConnection(canPort);
      }

      return connection != null;
    }

    public override void Initialize()
    {
      DbcSignal[] signals = null;

      try
      {
        // The first .dbc file returned for the executable's folder takes precedence. Any failure
        // while listing or loading it is swallowed and leads to the embedded resource, where
        // Single throws unless exactly one resource matches.
        string[] dbcFiles = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dbc");
  
        if (dbcFiles.Length > 0)
        {
          signals = DbcSignal.Load(dbcFiles[0]);
        }
      }
      catch { }

      if (signals == null)
      {
        signals = DbcSignal.Load(Utils.FindResources(Assembly.GetExecutingAssembly(), ".dbc").Single());
      }

      inputSignals  = Array.FindAll(signals, i => i.Sender == "BKS").OrderBy(i => i.Identifier).ToArray();
      outputSignals = Array.FindAll(signals, i => i.Sender == "Master").OrderBy(i => i.Identifier).ToArray();

      List<KeyValuePair<uint, uint>> ranges = new List<KeyValuePair<uint, uint>>();
      inputSignals.ToList().ForEach(i => ranges.Add(new KeyValuePair<uint, uint>(i.Identifier, i.Identifier)));
      ranges = ranges.OrderBy(i => i.Key).ToList();

      // Merges consecutive identifiers into ranges. The loop walks backwards so RemoveAt never
      // shifts entries it still has to visit. For example, 0x101, 0x102, 0x103 and 0x440 become
      // 0x101 to 0x103 plus 0x440; equal identifiers are not merged.
      for (int i = ranges.Count - 1; i > 0; i--)
      {
        if (ranges[i - 1].Value == ranges[i].Key - 1)
        {
          ranges[i - 1] = new KeyValuePair<uint, uint>(ranges[i - 1].Key, ranges[i].Value);
          ranges.RemoveAt(i);
        }
      }

      // Filters are set only after the port is open, with one Accept call per merged range.
      Port.Open();
      ranges.ForEach(i => (Port as CanPort).Accept(i.Key, i.Value));

      DbcInputs = Array.FindAll(inputSignals, i => 
        i.Identifier != FLASH_ID_DATA_INPUT && 
        i.Identifier != FRAME_ID_TEXT_INPUT &&
        i.Identifier != 0x440U &&
        i.Identifier != 0x441U &&
        i.Identifier != 0x414U
      );

      DbcOutputs = Array.FindAll(outputSignals, i => 
        i.Identifier != FLASH_ID_DATA_OUTPUT &&
        i.Identifier != 0x207U
      );

      FrameBuffer = new ConcurrentQueue<CanFrame>();
    }

    public override void Deinitialize()
    {
      Port.Close();
    }

    public override (List<InteractionModule>, List<WarningInfo>) Search()
    {
      Port.Flush();

      for (DateTime searchTime = DateTime.Now.AddSeconds(2); searchTime > DateTime.Now; )
      {
        // The 8-byte frame 0x207 is sent, just once, only after some frame arrives within the two
        // seconds. The following second is spent waiting for a reply, and other identifiers are
        // ignored.
        if ((Port as CanPort).Receive(out CanFrame frame))
        {
          (Port as CanPort).Send(new CanFrame(0x207, 8));

          for (DateTime answerTime = DateTime.Now.AddSeconds(1); answerTime > DateTime.Now; )
          {
            if ((Port as CanPort).Receive(out frame))
            {
              // Identifier 0x440 marks the current protocol. Parameter info or parameter data
              // frames mark the old one and end the search with a warning and no module.
              if (frame.Identifier == 0x440u)
              {
                return (new List<InteractionModule> { new BksModuleService(Port as CanPort,
                  Array.FindAll(inputSignals,  i => i.Identifier != FLASH_ID_DATA_INPUT  && i.Identifier != FRAME_ID_TEXT_INPUT && i.Identifier != FRAME_ID_PARAMETER_INFO && i.Identifier != FRAME_ID_PARAMETER_DATA),
                  Array.FindAll(outputSignals, i => i.Identifier != FLASH_ID_DATA_OUTPUT)
                ) }, new List<WarningInfo>());
              }
              else if ((frame.Identifier == FRAME_ID_PARAMETER_INFO) || (frame.Identifier == FRAME_ID_PARAMETER_DATA))
              {
                return (new List<InteractionModule>(), new List<WarningInfo>
                {
                  new WarningInfo(Localizer.GetString(("The old unsupported service protocol is detected", "Das alte nicht unterstützte Service-Protokoll wurde erkannt")))
                });
              }
            }
            else 
            {
              Thread.Sleep(1);
            }
          }

          return (new List<InteractionModule>(), new List<WarningInfo>());
        }

        Thread.Sleep(100);
      }

      return (new List<InteractionModule>(), new List<WarningInfo>());
    }
  }
}
