/*
 * Lets the user pick a communication interface and then a module on it. Clicking a port item makes
 * it the only active port, terminates any previous InteractionEngine, creates a new one for that
 * port and requests a module search. RefreshPortList and RefreshModuleList are public entry points
 * that repopulate the panels, clear the waiting state and set which search buttons are enabled.
 * Module items sit in an observable collection whose view hides virtual sockets unless the demo
 * toggle is checked. Task events and idle ticks from outside are passed on to the matching module
 * items through ProcessEvent and ProcessIdle.
 */
using Selvinex;
using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Melbevex.Controls
{
  public partial class TargetSelection : UserControl, ILocalizable
  {
    /// <summary>
    /// Raised to the main window when a module whose initialization succeeded is clicked, carrying
    /// that module item.
    /// </summary>
    public class SwitchToOperationEvent : TimeEvent
    {
      public ModuleItem Item { get; private set; }

      public SwitchToOperationEvent(object sender,
                                    ModuleItem item) : base(sender)
      {
        this.Item = item;
      }
    }

    /// <summary>
    /// Last status message as an untranslated bilingual pair. Every write to textBlockCurrentInfo
    /// in this class also updates this field, so OnCultureChange can render the current message
    /// again in the new language.
    /// </summary>
    private LocalizerText currentInfo;

    /// <summary>
    /// True while a port scan, module search or module load is pending. Each of these sets it, and
    /// RefreshPortList and RefreshModuleList clear it.
    /// </summary>
    public static readonly DependencyProperty IsWaitingProperty
      = DependencyProperty.Register("IsWaiting", typeof(bool), typeof(TargetSelection), new PropertyMetadata(false));
    public bool IsWaiting
    {
      get { return (bool)GetValue(IsWaitingProperty); }
      set { SetValue(IsWaitingProperty, value); }
    }

    /// <summary>
    /// Enabled by default so the first port scan can be started. It is disabled while a search runs
    /// and re-enabled by both refresh methods.
    /// </summary>
    public static readonly DependencyProperty IsButtonPortSearchEnabledProperty
      = DependencyProperty.Register("IsButtonPortSearchEnabled", typeof(bool), typeof(TargetSelection), new PropertyMetadata(true));
    public bool IsButtonPortSearchEnabled
    {
      get { return (bool)GetValue(IsButtonPortSearchEnabledProperty); }
      private set { SetValue(IsButtonPortSearchEnabledProperty, value); }
    }

    /// <summary>
    /// Disabled by default. Only RefreshModuleList enables it, and RefreshPortList disables it
    /// again, so a module search is offered only after one has already completed on the active
    /// port.
    /// </summary>
    public static readonly DependencyProperty IsButtonModuleSearchEnabledProperty
      = DependencyProperty.Register("IsButtonModuleSearchEnabled", typeof(bool), typeof(TargetSelection), new PropertyMetadata(false));
    public bool IsButtonModuleSearchEnabled
    {
      get { return (bool)GetValue(IsButtonModuleSearchEnabledProperty); }
      private set { SetValue(IsButtonModuleSearchEnabledProperty, value); }
    }

    public PortScan PortScan { get; private set; }

    /// <summary>
    /// Backing list for the module panel. Items are added only in RefreshModuleList and removed
    /// only in ClearModuleList, after their modules are shut down.
    /// </summary>
    private readonly ObservableCollection<ModuleItem> items = new ObservableCollection<ModuleItem>();

    /// <summary>
    /// Engine for the active port. It is null until a port is first selected and is replaced on
    /// every port selection.
    /// </summary>
    public InteractionEngine InteractionEngine { get; private set; }

    public TargetSelection()
    {
      this.InitializeComponent();
      this.itemsControlModules.ItemsSource = this.items;
      // The filter reads the toggle when the view is refreshed. OnVirtualsStateChanged calls
      // Refresh so that toggling takes effect on items already in the list.
      CollectionViewSource.GetDefaultView(this.items).Filter = i => this.toggleBoxVirtuals.IsChecked || !(i as ModuleItem).IsVirtualSocket;
      Localizer.SubscribeCultureChange(this, true);
    }

    public void OnCultureChange()
    {
      this.textBlockMainTitle.Text = Localizer.GetString(("Start a communication and select a module", "Eine Kommunikation starten und ein Modul auswählen"));
      this.textBlockPortsHeader.Text = Localizer.GetString(("Communication interfaces", "Kommunikationsschnittstellen"));
      this.roundButtonPorts.Caption = Localizer.GetString(("Search", "Suchen"));
      this.roundButtonPorts.ToolTip = Localizer.GetString(("Scan for available communication interfaces", "Nach verfügbaren Kommunikationsschnittstellen suchen"));
      this.textBlockModulesHeader.Text = Localizer.GetString(("Modules", "Module"));
      this.roundButtonModules.Caption = Localizer.GetString(("Search", "Suchen"));
      this.roundButtonModules.ToolTip = Localizer.GetString(("Scan for available modules", "Nach verfügbaren Modulen suchen"));
      this.textBlockVirtuals.Text = Localizer.GetString(("Demo", "Demo"));
      this.toggleBoxVirtuals.ToolTip = Localizer.GetString(("Additionally show virtual modules", "Zusätzlich virtuelle Module anzeigen"));
      this.textBlockSearchIssues.ToolTip = Localizer.GetString(("The last module search finished with warnings.\nDetailed information can be found in the text output.", "Die letzte Modulsuche wurde mit Warnungen beendet.\nDetaillierte Informationen finden Sie in der Textausgabe."));
      this.textBlockCurrentInfo.Text = Localizer.GetString(this.currentInfo);
      // Port items are created in code, so they are told about the culture change one by one.
      foreach (PortItem item in this.itemsControlPanelPorts.Items)
        item.OnCultureChange();
    }

    private void OnUserControlInitialized(object sender, EventArgs e)
    {
      // At design time the port panel is filled with an empty list and the settings are not read.
      if (DesignerProperties.GetIsInDesignMode(this))
        this.RefreshPortList(new CommunicationPort[] { }, false);
      else
      {
        // Restores the remembered ports. Passing false makes an empty list show "Please execute
        // the search." The StateChanged handler is attached only after the saved value is applied,
        // so restoring it does not run OnVirtualsStateChanged.
        this.RefreshPortList(App.Settings.GetLastPortList().ToArray(), false);
        this.toggleBoxVirtuals.IsChecked = App.Settings.ShowVirtuals;
        this.toggleBoxVirtuals.StateChanged += this.OnVirtualsStateChanged;
      }
      this.DataContext = this;
    }

    /// <summary>
    /// Handles three kinds of port item. An Ethernet placeholder asks for an address and then opens
    /// a concrete port. A Modbus RTU placeholder opens a menu of COM ports and baud rates. Any
    /// other port is a toggle: clicking the active port shuts communication down, otherwise that
    /// port becomes the active one.
    /// </summary>
    private void OnPortItemMouseLeftButtonUp(object sender,
                                             MouseButtonEventArgs e)
    {
      if ((sender as PortItem).Port is SingleEthernetSelection)
      {
        IpAddressWindow window = new IpAddressWindow(Localizer.GetString(("Communication over Ethernet", "Kommunikation über Ethernet")));
        if (MainWindow.ExecuteModal(window))
        {
          SingleEthernetPort port = new SingleEthernetPort(window.Input);
          // Reuses an item with the same host so repeated entries are not duplicated. If that item
          // is already active, nothing more happens.
          PortItem item = this.itemsControlPanelPorts.Items.Cast<PortItem>().ToList().Find(i => (i.Port as SingleEthernetPort)?.Host.Equals(port.Host) == true);
          if (item == null)
          {
            item = new PortItem(port);
            item.MouseLeftButtonUp += this.OnPortItemMouseLeftButtonUp;
            this.itemsControlPanelPorts.Items.Add(item);
          }
          else if (item.IsActive)
            return;
          // Calls this handler again with the concrete item. Its port is not a selection
          // placeholder, so it takes the activation path. The null event argument is never read.
          this.OnPortItemMouseLeftButtonUp(item, null);
          return;
        }
      }
      else
      {
        if ((sender as PortItem).Port is ModbusRtuSelection ports)
        {
          ContextMenu menu = (sender as PortItem).ContextMenu;
          menu.Items.Clear();
          // For example, ports 3 and 5 give COM3 and COM5 submenus, each with one entry per
          // RtuModbusBaudRate value, and 115200 is labelled as the default. Each entry's Tag
          // carries the RtuModbus that OnModbusPortClick opens.
          foreach (byte port in ports.Ports)
          {
            MenuItem menuItemPort = new MenuItem() { Header = $"COM{port}" };
            foreach (RtuModbusBaudRate baudRate in Enum.GetValues(typeof(RtuModbusBaudRate)))
            {
              MenuItem menuItemBaudRate = new MenuItem() { Header = Localizer.GetString(Localizer.TEXT_LABEL_BAUD_X, (int)baudRate) + (baudRate == RtuModbusBaudRate.Baud115200 ? Localizer.GetString((" (default)", " (Standard)")) : string.Empty), Tag = new RtuModbus(port, baudRate) };
              menuItemBaudRate.Click += this.OnModbusPortClick;
              menuItemPort.Items.Add(menuItemBaudRate);
            }
            menu.Items.Add(menuItemPort);
          }
          menu.PlacementTarget = sender as PortItem;
          menu.IsOpen = true;
          return;
        }
        if ((sender as PortItem).IsActive)
        {
          this.ShutdownCommunication();
          return;
        }
        // Remembers this port so it appears again at the next start.
        App.Settings.SetLastPortList((sender as PortItem).Port);
        foreach (PortItem item in this.itemsControlPanelPorts.Items)
          item.IsActive = item == sender;
        VisualUtils.FindLogicalParent<InteractionArea>(this).targetOperation.leftPanel.moduleView.HeaderText = (sender as PortItem).Text;
        // The old engine is terminated and also passed to the constructor of its replacement.
        this.InteractionEngine?.InvokeTermination();
        this.InteractionEngine = new InteractionEngine((sender as PortItem).Port, this.InteractionEngine);
        // Clears the module list and requests a search on the new engine before calling Launch.
        this.OnButtonClickModuleSearch(null, null);
        this.InteractionEngine.Launch();
      }
    }

    private void OnModuleItemMouseLeftButtonUp(object sender,
                                               MouseButtonEventArgs e)
    {
      // Clicks on modules that failed or have not finished initialization are ignored.
      if ((sender as ModuleItem).IsInitializationSucceeded)
      {
        (sender as ModuleItem).IsAttaching = true;
        MainWindow.Current.OnEvent(new SwitchToOperationEvent(this, sender as ModuleItem));
        this.textBlockSearchIssues.Visibility = Visibility.Collapsed;
        this.textBlockCurrentInfo.Text = Localizer.GetString(this.currentInfo = ("Loading module...", "Modul wird geladen..."));
        this.IsWaiting = true;
      }
    }

    private void OnButtonClickPortSearch(object sender, RoutedEventArgs e)
    {
      // Ignored while a scan is running. A null PortScan counts as not running.
      if (this.PortScan?.Running != true)
      {
        this.InteractionEngine?.InvokeTermination();
        this.itemsControlPanelPorts.Items.Clear();
        this.ClearModuleList();
        this.IsWaiting = true;
        this.IsButtonPortSearchEnabled = this.IsButtonModuleSearchEnabled = false;
        this.textBlockCurrentInfo.Text = Localizer.GetString(this.currentInfo = ("Searching for interfaces...", "Schnittstellen werden gesucht..."));
        (this.PortScan = new PortScan()).Launch();
      }
    }

    /// <summary>
    /// Called both from the button and directly after a port is activated. It needs
    /// InteractionEngine to be set.
    /// </summary>
    private void OnButtonClickModuleSearch(object sender,
                                           RoutedEventArgs e)
    {
      this.ClearModuleList();
      this.IsWaiting = true;
      this.IsButtonPortSearchEnabled = this.IsButtonModuleSearchEnabled = false;
      this.textBlockCurrentInfo.Text = Localizer.GetString(this.currentInfo = ("Searching for modules...", "Module werden gesucht..."));
      this.InteractionEngine.InvokeSearch();
    }

    private void OnVirtualsStateChanged(object sender,
                                        EventArgs e)
    {
      App.Settings.ShowVirtuals = this.toggleBoxVirtuals.IsChecked;
      CollectionViewSource.GetDefaultView(this.items).Refresh();
      // The message depends on the filtered view. With demo off and only virtual modules found, it
      // reports "No module available!".
      this.textBlockCurrentInfo.Text = Localizer.GetString(this.currentInfo = CollectionViewSource.GetDefaultView(this.items).IsEmpty ? ("No module available!", "Kein Modul verfügbar!") : ("Select a module.", "Ein Modul auswählen."));
    }

    private void OnModbusPortClick(object sender,
                                   RoutedEventArgs e)
    {
      RtuModbus port = (sender as MenuItem).Tag as RtuModbus;
      // Matches on both COM number and rate, so the same COM port at another baud rate gets its
      // own item.
      PortItem item = this.itemsControlPanelPorts.Items.Cast<PortItem>().ToList().Find(i => (i.Port as RtuModbus)?.Com == port.Com && (i.Port as RtuModbus)?.Rate == port.Rate);
      if (item == null)
      {
        item = new PortItem(port);
        item.MouseLeftButtonUp += this.OnPortItemMouseLeftButtonUp;
        this.itemsControlPanelPorts.Items.Add(item);
      }
      else if (item.IsActive)
        return;
      this.OnPortItemMouseLeftButtonUp(item, null);
    }

    /// <summary>
    /// Rebuilds the port panel from the same ports, which also clears the modules and resets the
    /// buttons, then terminates the engine.
    /// </summary>
    public void ShutdownCommunication()
    {
      CommunicationPort[] ports = new CommunicationPort[this.itemsControlPanelPorts.Items.Count];
      for (int i = 0; i < ports.Length; i++)
        ports[i] = (this.itemsControlPanelPorts.Items[i] as PortItem).Port;
      this.RefreshPortList(ports, false);
      this.InteractionEngine?.InvokeTermination();
    }

    public void RefreshPortList(IEnumerable<CommunicationPort> ports, bool current)
    {
      this.itemsControlPanelPorts.Items.Clear();
      this.ClearModuleList();
      foreach (CommunicationPort port in ports)
      {
        PortItem item = new PortItem(port);
        item.MouseLeftButtonUp += this.OnPortItemMouseLeftButtonUp;
        this.itemsControlPanelPorts.Items.Add(item);
      }
      this.IsWaiting = false;
      this.IsButtonPortSearchEnabled = true;
      this.IsButtonModuleSearchEnabled = false;
      // An empty list shows "No interface available." when current is true, and "Please execute
      // the search." when it is false.
      this.textBlockCurrentInfo.Text = this.itemsControlPanelPorts.Items.Count > 0 ? Localizer.GetString(this.currentInfo = ("Select an interface.", "Eine Schnittstelle auswählen.")) : current ? Localizer.GetString(this.currentInfo = ("No interface available.", "Keine Schnittstelle verfügbar.")) : Localizer.GetString(this.currentInfo = ("Please execute the search.", "Bitte die Suche ausführen."));
    }

    public void RefreshModuleList(IEnumerable<InteractionModule> modules, bool issues)
    {
      this.ClearModuleList();
      // Every module is cast to BksModule. An initialization task is queued for each item, and
      // clicks on an item depend on that task's result.
      foreach (BksModule module in modules.Cast<BksModule>())
      {
        ModuleItem item = new ModuleItem(module);
        new BksTaskInitialization(item).Enqueue();
        item.MouseLeftButtonUp += this.OnModuleItemMouseLeftButtonUp;
        this.items.Add(item);
      }
      this.IsWaiting = false;
      this.IsButtonPortSearchEnabled = this.IsButtonModuleSearchEnabled = true;
      this.textBlockSearchIssues.Visibility = issues ? Visibility.Visible : Visibility.Collapsed;
      // Reuses the toggle handler to reapply the filter and set the status message.
      this.OnVirtualsStateChanged(null, null);
    }

    /// <summary>
    /// Shuts down each module, flushes its tasks and unsubscribes it from culture changes before
    /// the items are dropped.
    /// </summary>
    private void ClearModuleList()
    {
      foreach (ModuleItem item in this.items)
      {
        item.Module.InvokeShutdown();
        item.Module.FlushTasks();
        Localizer.UnsubscribeCultureChange(item);
      }
      this.items.Clear();
      this.textBlockSearchIssues.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Passes the event to the first item whose module matches the sending task's module. Events
    /// for modules that are not listed are dropped.
    /// </summary>
    public void ProcessEvent(InteractionTaskEvent e)
    {
      foreach (ModuleItem item in this.items)
        if (item.Module == (e.Sender as InteractionTask).Module)
        {
          item.OnEvent(e);
          return;
        }
    }

    /// <summary>
    /// Gives each listed module item an idle tick.
    /// </summary>
    public void ProcessIdle()
    {
      foreach (ModuleItem item in this.items)
        item.OnIdle();
    }
  }
}
