/*
 * Exposes user settings as typed properties over the string values of the AppSettings base, keyed
 * by property name. The constructor passes a subkey of the current user's registry hive to
 * LoadFromRegistry, and Save passes the same subkey to SaveToRegistry. Booleans are stored as
 * bool.ToString text and parsed back, with a fixed default when a value is missing or unparsable.
 * Folder properties fall back to the executable's folder. The methods at the end build keys at run
 * time for parameter groups, signal groups and a most-recently-used list of communication ports.
 */
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

using Selvinex.Common;
using Selvinex.BKS;
using Selvinex.IO;


namespace Melbevex
{
  /// <summary>
  /// The base indexer yields null for a name with no value, which every getter here handles.
  /// Setters write "True" or "False", and bool.TryParse ignores case when reading them back, so a
  /// hand-edited "true" still counts.
  /// </summary>
  public class RegistrySettings : AppSettings
  {
    #region Localization 

    public bool GermanLanguage
    {
      get
      {
        // A stored value wins only if it parses. When it is missing or is anything other than true
        // or false, the result follows Localizer.IsGerman.
        return (this[nameof(GermanLanguage)] is string value && bool.TryParse(value, out bool result)) ? result : Localizer.IsGerman;
      }

      set
      {
        this[nameof(GermanLanguage)] = value.ToString();
      }
    }

    #endregion

    #region Window 

    public string MainWindow
    {
      get
      {
        // A missing value comes back as an empty string, not null. WorkArea, TargetOperation and
        // MessageFilter behave the same way.
        return this[nameof(MainWindow)] ?? string.Empty;
      }

      set
      {
        this[nameof(MainWindow)] = value;
      }
    }

    public string WorkArea
    {
      get
      {
        return this[nameof(WorkArea)] ?? string.Empty;
      }

      set
      {
        this[nameof(WorkArea)] = value;
      }
    }

    #endregion 

    #region Behaviour 

    public string TargetOperation
    {
      get
      {
        return this[nameof(TargetOperation)] ?? string.Empty;
      }

      set
      {
        this[nameof(TargetOperation)] = value;
      }
    }

    public string MessageFilter
    {
      get
      {
        return this[nameof(MessageFilter)] ?? string.Empty;
      }

      set
      {
        this[nameof(MessageFilter)] = value;
      }
    }

    #endregion 

    #region Preferences

    public bool ShowVirtuals
    {
      get
      {
        // Defaults to false, since only stored text that parses as true yields true. ModuleView,
        // StatusInfo, AdvancedStatus, AdvancedControl, the referencing, positioning and gripping
        // commands, HistoryItems, CustomProgram, SlowLoop and FastLoop use the same rule.
        return ((this[nameof(ShowVirtuals)] != null) && bool.TryParse(this[nameof(ShowVirtuals)], out bool result)) && result;
      }

      set
      {
        this[nameof(ShowVirtuals)] = value.ToString();
      }
    }

    public string LogPath
    {
      get
      {
        // A stored folder is used only if it is non-blank and exists at the moment of reading;
        // otherwise the executing assembly's folder is returned. The setter stores any text, so a
        // folder deleted later makes the getter fall back. The other path properties apply the
        // same check.
        return (!string.IsNullOrWhiteSpace(this[nameof(LogPath)]) && Directory.Exists(this[nameof(LogPath)])) ? this[nameof(LogPath)] : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }
  
      set
      {
        this[nameof(LogPath)] = value;
      }
    }

    public string ConfigurationPath
    {
      get
      {
        return (!string.IsNullOrWhiteSpace(this[nameof(ConfigurationPath)]) && Directory.Exists(this[nameof(ConfigurationPath)])) ? this[nameof(ConfigurationPath)] : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }
  
      set
      {
        this[nameof(ConfigurationPath)] = value;
      }
    }

    public string PdfPath
    {
      get
      {
        return (!string.IsNullOrWhiteSpace(this[nameof(PdfPath)]) && Directory.Exists(this[nameof(PdfPath)])) ? this[nameof(PdfPath)] : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }
  
      set
      {
        this[nameof(PdfPath)] = value;
      }
    }

    public string HistoryPath
    {
      get
      {
        return (!string.IsNullOrWhiteSpace(this[nameof(HistoryPath)]) && Directory.Exists(this[nameof(HistoryPath)])) ? this[nameof(HistoryPath)] : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }
  
      set
      {
        this[nameof(HistoryPath)] = value;
      }
    }

    public string DebugPath
    {
      get
      {
        return (!string.IsNullOrWhiteSpace(this[nameof(DebugPath)]) && Directory.Exists(this[nameof(DebugPath)])) ? this[nameof(DebugPath)] : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }
  
      set
      {
        this[nameof(DebugPath)] = value;
      }
    }

    public string FirmwarePath
    {
      get
      {
        return (!string.IsNullOrWhiteSpace(this[nameof(FirmwarePath)]) && Directory.Exists(this[nameof(FirmwarePath)])) ? this[nameof(FirmwarePath)] : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }
  
      set
      {
        this[nameof(FirmwarePath)] = value;
      }
    }

    public string ScriptPath
    {
      get
      {
        return (!string.IsNullOrWhiteSpace(this[nameof(ScriptPath)]) && Directory.Exists(this[nameof(ScriptPath)])) ? this[nameof(ScriptPath)] : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }
  
      set
      {
        this[nameof(ScriptPath)] = value;
      }
    }

    #endregion 

    #region Ribbon page: Status

    public bool ModuleView
    {
      get
      {
        return ((this[nameof(ModuleView)] != null) && bool.TryParse(this[nameof(ModuleView)], out bool result)) && result;
      }
 
      set
      {
        this[nameof(ModuleView)] = value.ToString();
      }
    }

    public bool StatusInfo
    {
      get
      {
        return (this[nameof(StatusInfo)] != null) && bool.TryParse(this[nameof(StatusInfo)], out bool result) && result;
      }

      set
      {
        this[nameof(StatusInfo)] = value.ToString();
      }
    }

    public bool AdvancedStatus
    {
      get
      {
        return ((this[nameof(AdvancedStatus)] != null) && bool.TryParse(this[nameof(AdvancedStatus)], out bool result)) && result;
      }
 
      set
      {
        this[nameof(AdvancedStatus)] = value.ToString();
      }
    }

    #endregion 

    #region Ribbon page: Control

    public bool AdvancedControl
    {
      get
      {
        return ((this[nameof(AdvancedControl)] != null) && bool.TryParse(this[nameof(AdvancedControl)], out bool result)) && result;
      }
 
      set
      {
        this[nameof(AdvancedControl)] = value.ToString();
      }
    }

    public bool ControlInfo
    {
      get
      {
        // Defaults to true: a missing or unparsable value gives true, so only a stored "False"
        // turns it off. BusMonitor, both jogging commands, MiscellaneousCommands and
        // ParameterGrouping use this inverted pattern.
        return (this[nameof(ControlInfo)] == null || !bool.TryParse(this[nameof(ControlInfo)], out bool result)) || result;
      }

      set
      {
        this[nameof(ControlInfo)] = value.ToString();
      }
    }

    public bool BusMonitor
    {
      get
      {
        return (this[nameof(BusMonitor)] == null || !bool.TryParse(this[nameof(BusMonitor)], out bool result)) || result;
      }

      set
      {
        this[nameof(BusMonitor)] = value.ToString();
      }
    }

    public bool ReferencingCommand
    {
      get
      {
        return ((this[nameof(ReferencingCommand)] != null) &&  (bool.TryParse(this[nameof(ReferencingCommand)], out bool result)) && result);
      }  

      set
      {
        this[nameof(ReferencingCommand)] = value.ToString();
      }
    }

    public bool PositioningCommand
    {
      get
      {
        return ((this[nameof(PositioningCommand)] != null) && (bool.TryParse(this[nameof(PositioningCommand)], out bool result)) && result);
      }

      set
      {
        this[nameof(PositioningCommand)] = value.ToString();
      }
    }

    public bool GrippingCommandLegacy
    {
      get
      {
        return ((this[nameof(GrippingCommandLegacy)] != null) && (bool.TryParse(this[nameof(GrippingCommandLegacy)], out bool result)) && result);
      }
  
      set
      {
        this[nameof(GrippingCommandLegacy)] = value.ToString();
      }
    }

    public bool GrippingCommandNew
    {
      get
      {
        return ((this[nameof(GrippingCommandNew)] != null) && (bool.TryParse(this[nameof(GrippingCommandNew)], out bool result)) && result);
      }
  
      set
      {
        this[nameof(GrippingCommandNew)] = value.ToString();
      }
    }

    public bool JoggingCommandLegacy
    {
      get
      {
        return (this[nameof(JoggingCommandLegacy)] == null || !bool.TryParse(this[nameof(JoggingCommandLegacy)], out bool result)) || result;
      }

      set
      {
        this[nameof(JoggingCommandLegacy)] = value.ToString();
      }
    }

    public bool JoggingCommandNew
    {
      get
      {
        return (this[nameof(JoggingCommandNew)] == null || !bool.TryParse(this[nameof(JoggingCommandNew)], out bool result)) || result;
      }
  
      set
      {
        this[nameof(JoggingCommandNew)] = value.ToString();
      }
    }

    public bool MiscellaneousCommands
    {
      get
      {
        return (this[nameof(MiscellaneousCommands)] == null || !bool.TryParse(this[nameof(MiscellaneousCommands)], out bool result)) || result;
      }

      set
      {
        this[nameof(MiscellaneousCommands)] = value.ToString();
      }
    }

    public bool HistoryItems
    {
      get
      {
        return ((this[nameof(HistoryItems)] != null) && (bool.TryParse(this[nameof(HistoryItems)], out bool result)) && result);
      }
 
      set
      {
        this[nameof(HistoryItems)] = value.ToString();
      }
    }

    public bool CustomProgram
    {
      get
      {
        return ((this[nameof(CustomProgram)] != null) && bool.TryParse(this[nameof(CustomProgram)], out bool result)) && result;
      }
 
      set
      {
        this[nameof(CustomProgram)] = value.ToString();
      }
    }

    public bool SlowLoop
    {
      get
      {
        return ((this[nameof(SlowLoop)] != null) && bool.TryParse(this[nameof(SlowLoop)], out bool result)) && result;
      }
  
      set
      {
        this[nameof(SlowLoop)] = value.ToString();
      }
    }

    public bool FastLoop
    {
      get
      {
        return (this[nameof(FastLoop)] != null) && bool.TryParse(this[nameof(FastLoop)], out bool result) && result;
      }

      set
      {
        this[nameof(FastLoop)] = value.ToString();
      }
    }

    public bool ParameterGrouping
    {
      get
      {
        return (this[nameof(ParameterGrouping)] == null || !bool.TryParse(this[nameof(ParameterGrouping)], out bool result)) || result;
      }

      set
      {
        this[nameof(ParameterGrouping)] = value.ToString();
      }
    }

    #endregion 

    #region Methods 

    /// <summary>
    /// OpenSubKey opens the key read-only and returns null when the subkey does not exist yet, so
    /// LoadFromRegistry can receive null on a first start.
    /// </summary>
    public RegistrySettings() : base()
    {
      LoadFromRegistry(Registry.CurrentUser.OpenSubKey(Utils.GetSelvinexRegistry()));
    }

    /// <summary>
    /// CreateSubKey creates the subkey if it is missing and opens it for writing, so saving works
    /// even when the constructor found no key.
    /// </summary>
    public void Save()
    {
      SaveToRegistry(Registry.CurrentUser.CreateSubKey(Utils.GetSelvinexRegistry()));
    }

    /// <summary>
    /// For example, Identification gives "ParameterGroupIdentification", and null, meaning all
    /// groups, gives "ParameterGroupAll".
    /// </summary>
    private string GetParameterGroupKey(AdiParameterGroup? group) => "ParameterGroup" + (group.HasValue ? group.ToString() : "All");
  
    public bool GetParameterGroupValue(AdiParameterGroup? group)
    {
      // A stored parsable value always wins. If none is present, null and Identification count as
      // true and every other group counts as false.
      return (group == null || group == AdiParameterGroup.Identification) 
        ? this[GetParameterGroupKey(group)] == null || !bool.TryParse(this[GetParameterGroupKey(group)], out bool result) || result
        : this[GetParameterGroupKey(group)] != null && bool.TryParse(this[GetParameterGroupKey(group)], out result) && result;
    }

    public void SetParameterGroupValue(AdiParameterGroup? group, bool value)
    {
      this[GetParameterGroupKey(group)] = value.ToString();
    }

    /// <summary>
    /// Upper-case hex with at least three digits: 0x440 gives "SignalGroup440", 0x1A gives
    /// "SignalGroup01A", and wider identifiers keep all their digits.
    /// </summary>
    private string GetSignalGroupKey(uint identifier) => $"SignalGroup{identifier:X3}";

    public bool GetSignalGroupValue(uint identifier)
    {
      return this[GetSignalGroupKey(identifier)] != null && bool.TryParse(this[GetSignalGroupKey(identifier)], out bool result) && result;
    }

    public void SetSignalGroupValue(uint identifier, bool value)
    {
      this[GetSignalGroupKey(identifier)] = value.ToString();
    }
    
    private string GetLastPortKey(int index) => $"LastPort{index}";

    public IEnumerable<CommunicationPort> GetLastPortList()
    {
      // Slots are read most recent first. An empty slot is skipped instead of ending the list.
      for (int i = 1; i <= 4; i++)
      {
        if (this[GetLastPortKey(i)] is string port)
        {
          // CommunicationPort.TryParse is tried first, and text it rejects gets a second try as a
          // SingleEthernetPort. Text neither accepts is dropped silently.
          if (CommunicationPort.TryParse(port, out CommunicationPort parsedPort))
          {
            yield return parsedPort;
          }
          else if (SingleEthernetPort.TryParse(port, out SingleEthernetPort parsedTcp))
          {
            yield return parsedTcp;
          }
        }
      }
    }

    /// <summary>
    /// Moves last to the front and keeps the rest in their old order, dropping any entry whose text
    /// equals last's. For example, stored A, B, C with last = B gives B, A, C, while last = D gives
    /// D, A, B, C.
    /// </summary>
    public void SetLastPortList(CommunicationPort last)
    {
      List<CommunicationPort> ports = new List<CommunicationPort> { last };

      foreach (CommunicationPort port in GetLastPortList())
      {
        if (port.ToString() != last.ToString())
        {
          ports.Add(port);
        }
      }

      // Writes one slot per entry starting at LastPort1, and higher slots keep their old text.
      // Four stored ports plus a new one fill LastPort1 to LastPort5, while GetLastPortList reads
      // back only the first four.
      for (int i = 0; i < ports.Count; i++)
      {
        this[GetLastPortKey(i + 1)] = ports[i].ToString();
      }
    }

    #endregion 
  }
}
