using System;
using System.Collections.Generic;
using System.Linq;

using Selvinex.Common;
using Selvinex.IO;
using Selvinex.BKS;

namespace Melbevex
{
  /// <summary>
  /// Connection over a Modbus RTU serial line; Search probes every slave address and wraps each one
  /// that answers as a module.
  /// </summary>
  public class RtuConnection : InteractionEngineConnection
  {
    public const byte MIN_SLAVE_ID = 0x01;
    /// <summary>
    /// 0xF7 (247) is the highest unicast slave address in Modbus; 0 is broadcast and gets no reply.
    /// </summary>
    public const byte MAX_SLAVE_ID = 0xF7;

    private RtuConnection(RtuModbus port) : base(port) { }

    public static bool TryCreate(CommunicationPort port, out InteractionEngineConnection connection)
    {
      connection = null;

      if (port is RtuModbus rtuPort)
      {
        connection = new RtuConnection(rtuPort);
      }

      // False, with a null connection, for any port that is not RtuModbus.
      return connection != null;
    }

    public override void Initialize()
    {
      if (!Port.Active)
      {
        Port.Open();
      }
    }

    public override void Deinitialize()
    {
      if (Port.Active)
      {
        Port.Close();
      }
    }

    public override (List<InteractionModule>, List<WarningInfo>) Search()
    {
      List<InteractionModule> modules = new List<InteractionModule>();

      foreach (byte slave in FindAvailableSlaves(Port as RtuModbus))
      {
        modules.Add(new BksModule(new RtuSocket(Port as RtuModbus, slave), $"Slave {slave}"));
      }

      return (modules, new List<WarningInfo>());
    }
    
    /// <summary>
    /// Sends a read-register probe to each address and collects the addresses whose replies have a
    /// valid CRC; the result is sorted and holds no duplicates.
    /// </summary>
    public static byte[] FindAvailableSlaves(RtuModbus port)
    {
      List<byte> idList = new List<byte>();
      Queue<byte> idQueue = new Queue<byte>();

      // The loop stops at MAX_SLAVE_ID, below byte.MaxValue, so the byte counter cannot wrap round
      // and loop forever.
      for (byte id = MIN_SLAVE_ID; id <= MAX_SLAVE_ID; id++)
      {
        idQueue.Enqueue(id);        
      }

      // Shuffle queue to obtain random distribution
      {
        Random random = new Random();
        idQueue = new Queue<byte>(idQueue.OrderBy(x => random.Next()));
      }
      
      // A failing port read or write ends the scan with its exception, so no slave goes missing
      // unnoticed.
      {
        // Empty receiving buffer 
        while (port.Receive(byte.MaxValue, out _));

        byte[] receiveBuffer = null;
        // The scan ends once 100 ms pass with nothing received and no probe sent; every probe
        // pushes this deadline out again.
        DateTime lastResponse = DateTime.Now.AddMilliseconds(100);

        while (lastResponse > DateTime.Now)
        {
          if (port.Receive(byte.MaxValue, out byte[] data))
          {
            receiveBuffer = Bytes.Combine(receiveBuffer, data);

            // Looks for a reply with function 0x03 and byte count 0x02. The address byte comes
            // just before it, so a match at index 0 is skipped, and six more bytes are needed.
            // After each match the buffer keeps only what follows.
            for (int index = 0; (index = Bytes.Search(receiveBuffer, new byte[] { 0x03, 0x02 })) >= 0 && receiveBuffer.Length - index >= 6; receiveBuffer = (receiveBuffer.Length > index + 6) ? Bytes.Extract(receiveBuffer, index + 6, receiveBuffer.Length - index - 6) : new byte[0])
            {
              // Accepted only if the register value's high byte equals the address, and the CRC
              // over address, function, count and two data bytes matches the little-endian CRC
              // after them.
              if ((index > 0) && (receiveBuffer[index - 1] == receiveBuffer[index + 2]) && (RtuSocket.CalculateCrc(receiveBuffer, index - 1, 5) == BitConverter.ToUInt16(receiveBuffer, index + 4)) && (!idList.Exists(i => i == receiveBuffer[index - 1])))
              {
                idList.Add(receiveBuffer[index - 1]);
              }
            }
          }
          else 
          { 
            if (idQueue.Count > 0)
            {
              // Function 0x03 reads one holding register at address 0x11A7.
              byte[] probeTelegram = { idQueue.Dequeue(), 0x03, 0x11, 0xA7, 0x00, 0x01 };
              port.Send(Bytes.Combine(probeTelegram, BitConverter.GetBytes(RtuSocket.CalculateCrc(probeTelegram))));
              lastResponse = DateTime.Now.AddMilliseconds(100);
            }

            // A new probe goes out only when a receive finds no data, so replies are parsed
            // between probes.
            System.Threading.Thread.Sleep(10);
          }
        }
      }
  
      idList.Sort();
      return idList.ToArray();
    }  
  }
}
