/*
 * Provides a per-module tools menu opened from a button, acting on the ModuleItem held in the
 * control's Tag. The item is highlighted while the menu is open. OnButtonClick relabels the
 * entries and shows or enables each one according to the item's socket kind and initialization
 * state before opening the menu. OnMenuItemClick acts on whichever entry was clicked, opening
 * dialogs or queuing tasks.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
  public partial class ToolsMenu : UserControl
  {
    public ToolsMenu()
    {
      this.InitializeComponent();
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
      (this.Tag as ModuleItem).IsHighlighted = true;
    }

    private void OnContextMenuClosed(object sender, RoutedEventArgs e)
    {
      (this.Tag as ModuleItem).IsHighlighted = false;
    }

    /// <summary>
    /// Headers are set on every open, so they follow the current culture without a culture-change
    /// subscription. The separator's Tag is set to the module identifier.
    /// </summary>
    private void OnButtonClick(object sender, RoutedEventArgs e)
    {
      ModuleItem item = this.Tag as ModuleItem;
      item.IsHighlighted = true;
      this.separatorModule.Tag = item.Module.Identifier;
      this.menuItemNetwork.Header = Localizer.GetString(("Change network settings...", "Netzwerkeinstellungen ändern..."));
      this.menuItemWink.Header = Localizer.GetString(("Identify with LED", "Mit LED identifizieren"));
      this.menuItemSlave.Header = Localizer.GetString(("Change slave ID...", "Slave-ID ändern..."));
      this.menuItemFirmware.Header = Localizer.GetString(("Flash firmware...", "Firmware flashen..."));
      this.menuItemDebug.Header = Localizer.GetString(("Store debug messages...", "Debug-Meldungen speichern..."));
      // Network settings are offered only for web sockets whose port is not a single Ethernet
      // port.
      this.menuItemNetwork.Visibility = (item.Module as BksModule)?.Socket is WebSocket webSocket && !(webSocket.Port is SingleEthernetPort) ? Visibility.Visible : Visibility.Collapsed;
      this.menuItemWink.Visibility = item.IsWebSocket ? Visibility.Visible : Visibility.Collapsed;
      this.menuItemSlave.Visibility = item.IsRtuSocket ? Visibility.Visible : Visibility.Collapsed;
      this.menuItemSlave.IsEnabled = item.IsInitializationSucceeded;
      this.menuItemFirmware.Visibility = item.IsServiceSocket || item.IsWebSocket || item.IsRtuSocket ? Visibility.Visible : Visibility.Collapsed;
      this.menuItemFirmware.IsEnabled = item.IsInitializationSucceeded;
      // A missing user level is treated as OPERATOR and passes the check. The entry also needs
      // successful initialization and a socket with the dbg_msg_req parameter.
      this.menuItemDebug.Visibility = item.IsInitializationSucceeded && item.Summary.User.GetValueOrDefault(BksUserLevel.OPERATOR) >= BksUserLevel.OPERATOR && (item.Module as BksModule).Socket.HasParameter(BksParameterCode.dbg_msg_req) ? Visibility.Visible : Visibility.Collapsed;
      VisualUtils.ShowContextMenu(this);
    }

    /// <summary>
    /// Dialog titles combine the module with the menu header minus trailing dots, for example
    /// "Change slave ID..." becomes "Change slave ID".
    /// </summary>
    private void OnMenuItemClick(object sender, RoutedEventArgs e)
    {
      ModuleItem item = this.Tag as ModuleItem;
      if (sender == this.menuItemNetwork)
      {
        NetworkSettingsWindow window = new NetworkSettingsWindow($"{item.Module}: {this.menuItemNetwork.Header.ToString().TrimEnd('.')}", ((item.Module as BksModule).Socket as WebSocket).Info.DeviceConfiguration);
        // The task runs only if the dialog is confirmed and the new configuration differs from the
        // current one.
        if (MainWindow.ExecuteModal(window) && !window.Input.Equals(((item.Module as BksModule).Socket as WebSocket).Info.DeviceConfiguration))
          MainWindow.ExecuteModal(new TaskProgressWindow(new BksTaskSetNetwork(item, window.Input), window.Title, false));
      }
      else
      {
        if (sender == this.menuItemWink)
        {
          new BksTaskSendWink(item).Enqueue();
          return;
        }
        if (sender == this.menuItemSlave)
        {
          SlaveIdWindow window = new SlaveIdWindow($"{item.Module}: {this.menuItemSlave.Header.ToString().TrimEnd('.')}", ((item.Module as BksModule).Socket as RtuSocket).Slave);
          // As with the network settings, an unchanged slave ID starts no task.
          if (MainWindow.ExecuteModal(window) && window.Input != ((item.Module as BksModule).Socket as RtuSocket).Slave)
            MainWindow.ExecuteModal(new TaskProgressWindow(new BksTaskChangeSlaveId(item, window.Input), window.Title, false));
        }
        else
        {
          if (sender == this.menuItemFirmware)
          {
            item.FlashFirmware();
            return;
          }
          if (sender == this.menuItemDebug)
            item.StoreDebug();
        }
      }
    }
  }
}
