using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Selvinex.BKS;
using Selvinex.Common;
using Selvinex.Flash;

namespace Melbevex.Controls
{
    /// <summary>
    /// The entry of a module in the module list. It takes the results of the module's tasks and,
    /// while its module is opened in the operation view, keeps that view live.
    /// </summary>
    public partial class ModuleItem : UserControl, IInteractionModuleItem, ILocalizable
    {
        /// <summary>
        /// Milliseconds from one status poll of the opened module to the next.
        /// </summary>
        private const int STATUS_POLL_INTERVAL = 100;

        public static readonly DependencyProperty ModuleInfoProperty = DependencyProperty.Register("ModuleInfo", typeof(string), typeof(ModuleItem));
        /// <summary>
        /// This picture stays until the initialization has read the module type.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(string), typeof(ModuleItem), new PropertyMetadata("/Pictures/UnknownModule.png"));
        public static readonly DependencyProperty IsAttachingProperty = DependencyProperty.Register("IsAttaching", typeof(bool), typeof(ModuleItem));
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(ModuleItem));

        /// <summary>
        /// Parameters asked for with AddParameterRequest, read one after another in this order.
        /// </summary>
        private readonly List<AdiParameter> requests = new List<AdiParameter>();
        private BksTaskPollStatus status;
        private BksTaskPollParameter poll;

        public InteractionModule Module { get; private set; }
        public ModuleItemSummary Summary { get; private set; }
        /// <summary>
        /// Empty until the initialization has finished, then the parameters it created.
        /// </summary>
        public List<AdiParameter> Parameters { get; private set; }
        /// <summary>
        /// Set by the operation view the item is attached to, and cleared on detach.
        /// </summary>
        public TargetOperation Operation { get; set; }
        public bool IsInitializationSucceeded { get; private set; }
        /// <summary>
        /// True from the end of the switch to the operation view until the detach. Only then does
        /// OnIdle keep the module live.
        /// </summary>
        public bool IsActive { get; set; }

        public string ModuleInfo
        {
            get => (string)GetValue(ModuleInfoProperty);
            set => SetValue(ModuleInfoProperty, value);
        }
        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            private set => SetValue(ImageSourceProperty, value);
        }
        public bool IsAttaching
        {
            get => (bool)GetValue(IsAttachingProperty);
            set => SetValue(IsAttachingProperty, value);
        }
        public bool IsHighlighted
        {
            get => (bool)GetValue(IsHighlightedProperty);
            set => SetValue(IsHighlightedProperty, value);
        }

        private BksSocket Socket => (Module as BksModule).Socket;
        public bool IsVirtualSocket => Socket is VirtualSocket;
        public bool IsRtuSocket => Socket is RtuSocket;
        public bool IsWebSocket => Socket is WebSocket;
        public bool IsServiceSocket => Socket is ServiceSocket;

        public ModuleItem(BksModule module)
        {
            Module = module;
            Parameters = new List<AdiParameter>();
            // The view binds to this item's own properties, and the ToolsMenu gets it as its Tag.
            DataContext = this;
            InitializeComponent();
            // The summary needs Module, and its first refresh sets ModuleInfo.
            Summary = new ModuleItemSummary(this);
            // TargetSelection unsubscribes the item when it clears the list.
            Localizer.SubscribeCultureChange(this);
        }

        public void OnCultureChange() => Summary.Refresh();

        #region IInteractionModuleItem

        /// <summary>
        /// Operation is already set. The first status poll is queued at once; a service module
        /// first drops what its bus delivered while it was not opened.
        /// </summary>
        public void OnAttach()
        {
            requests.Clear();
            poll = null;
            if (Module is BksModuleService)
                new BksTaskDropIncoming(this).Enqueue();
            (status = new BksTaskPollStatus(this)).Enqueue();
        }

        public void OnDetach()
        {
            IsActive = false;
            Operation = null;
            requests.Clear();
        }

        /// <summary>
        /// Does nothing unless the item is active. The status poll is queued again once the last one
        /// has run and its timer is ready, and a failed poll marks the module offline. Requested
        /// parameters are read one at a time. The module's events and signals then go to the panels
        /// that show them, and a running script is stepped.
        /// </summary>
        public void OnIdle()
        {
            if (!IsActive)
                return;

            if (status.State > InteractionTaskState.Started)
            {
                Operation.leftPanel.moduleView.IsOnline = status.State != InteractionTaskState.Failed;
                if (status.IsReady)
                {
                    status.SetTimer(STATUS_POLL_INTERVAL);
                    status.Enqueue();
                }
            }

            if ((poll == null || poll.State > InteractionTaskState.Started) && requests.Count > 0)
            {
                (poll = new BksTaskPollParameter(this, requests[0])).Enqueue();
                requests.RemoveAt(0);
            }

            foreach (TimeEvent e in (Module as BksModule).TakeEvents())
            {
                if (e is BksSocket.StatusReadEvent s)
                {
                    Operation.leftPanel.UpdateStatus(s.Status);
                    (Operation.leftPanel.collapsibleBoxBusMonitor.Content as BusMonitor).UpdateStatus(s.Data);
                }
                else if (e is BksSocket.ControlWrittenEvent c)
                {
                    Operation.leftPanel.UpdateControl(c.Control);
                    (Operation.leftPanel.collapsibleBoxBusMonitor.Content as BusMonitor).UpdateControl(c.Data);
                }
                else if (e is BksSocket.ParameterReadEvent r)
                    UpdateParameter(r.Parameter);
                else if (e is BksSocket.ParameterWrittenEvent w)
                    UpdateParameter(w.Parameter);
                else if (e is BksSocket.UserWarningEvent || e is BksSocket.AuthorityWarningEvent)
                    Operation.leftPanel.accessMenu.Shake();
            }

            if (Module is BksModuleService service)
                Operation.rightPanel.inputSignals.UpdateSignals(service);

            Operation.centerPanel.scriptPanel.CheckProgram();
        }

        /// <summary>
        /// A finished initialization gives the parameters and the summary; a finished history read
        /// goes to the history panel while the item is attached.
        /// </summary>
        public void OnEvent(InteractionTaskEvent e)
        {
            if (e is InteractionTask.FinishEvent)
            {
                if (e.Sender is BksTaskInitialization initialization)
                {
                    Parameters = new List<AdiParameter>(initialization.Parameters);
                    Parameters.ForEach(UpdateSummary);
                    IsInitializationSucceeded = true;
                }
                else if (e.Sender is BksTaskReadHistory history)
                    Operation?.rightPanel.historyPanel.UpdateList(history.Index, history.Text);
            }
        }

        #endregion

        /// <summary>
        /// Queues a read of the parameter, unless it is already waiting.
        /// </summary>
        public void AddParameterRequest(AdiParameter parameter)
        {
            if (!requests.Contains(parameter))
                requests.Add(parameter);
        }

        /// <summary>
        /// Asks for an Intel HEX file and whether the zero vector offset is to be detected after
        /// flashing, then flashes in a progress window that cannot be cancelled.
        /// </summary>
        public void FlashFirmware()
        {
            string title = $"{Module}: {Localizer.GetString(("Flash firmware", "Firmware flashen"))}";
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = title,
                Filter = Localizer.GetString(("Firmware files (*.{0})|*.{0}", "Firmware-Dateien (*.{0})|*.{0}"), "hex"),
                InitialDirectory = App.Settings.FirmwarePath
            };

            if (MainWindow.ExecuteModal(dialog))
            {
                App.Settings.FirmwarePath = Path.GetDirectoryName(dialog.FileName);
                TiFirmware firmware;
                try
                {
                    firmware = new TiFirmware(dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageWindow.ShowException(title, ex);
                    return;
                }

                // Cancel, or closing the question, flashes nothing.
                MessageWindowResult answer = MessageWindow.ShowMessage(Localizer.GetString(("Detect the zero vector offset after flashing? The module moves for it.", "Den Nullvektor-Offset nach dem Flashen ermitteln? Das Modul bewegt sich dafür.")), title, MessageWindowPicture.Question, MessageWindowButtons.YesNoCancel, MessageWindowResult.No);
                if (answer == MessageWindowResult.Yes || answer == MessageWindowResult.No)
                    MainWindow.ExecuteModal(new TaskProgressWindow(new BksTaskFlash(this, firmware, answer == MessageWindowResult.Yes), title, false, Localizer.GetString(("Do not switch off the module or the communication during the flash process!", "Das Modul und die Kommunikation während des Flash-Vorgangs nicht abschalten!"))));
            }
        }

        /// <summary>
        /// Asks for a text file and stores the module's debug messages there in a progress window
        /// that can be cancelled.
        /// </summary>
        public void StoreDebug()
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = $"{Module}: {Localizer.GetString(("Store debug messages", "Debug-Meldungen speichern"))}",
                DefaultExt = "txt",
                Filter = Localizer.GetString(("Text files (*.{0})|*.{0}", "Text-Dateien (*.{0})|*.{0}"), "txt"),
                InitialDirectory = App.Settings.DebugPath
            };

            if (MainWindow.ExecuteModal(dialog))
            {
                App.Settings.DebugPath = Path.GetDirectoryName(dialog.FileName);
                MainWindow.ExecuteModal(new TaskProgressWindow(new BksTaskStoreDebug(this, dialog.FileName), dialog.Title, true));
            }
        }

        /// <summary>
        /// The value read or written, often into a task's copy, becomes the value of the item's own
        /// parameter with that code, and every panel that shows it is updated. A new user level also
        /// changes which commands and parameters are offered.
        /// </summary>
        private void UpdateParameter(AdiParameter source)
        {
            AdiParameter parameter = Parameters.Find(i => i.Descriptor.Code == source.Descriptor.Code);
            if (parameter == null)
                return;

            parameter.Data = source.Data;
            UpdateSummary(parameter);

            ControlPanel controlPanel = Operation.centerPanel.controlPanel;
            (controlPanel.collapsibleBoxPositioningCommand.Content as PositioningCommand).UpdateParameterValue(parameter);
            (controlPanel.collapsibleBoxGrippingCommandLegacy.Content as GrippingCommandLegacy).UpdateParameterValue(parameter);
            (controlPanel.collapsibleBoxGrippingCommandNew.Content as GrippingCommandNew).UpdateParameterValue(parameter);
            (controlPanel.collapsibleBoxJoggingCommandNew.Content as JoggingCommandNew).UpdateParameterValue(parameter);
            Operation.rightPanel.configurationPanel.UpdateValue(parameter.Descriptor.Code);

            if (parameter.Descriptor.Code == BksParameterCode.actual_user && Summary.User.HasValue)
            {
                (controlPanel.collapsibleBoxGeneralCommands.Content as GeneralCommands).UpdateUser(Summary.User.Value);
                (controlPanel.collapsibleBoxMiscellaneousCommands.Content as MiscellaneousCommands).UpdateUser(Summary.User.Value);
                Operation.rightPanel.configurationPanel.UpdateView();
            }
        }

        /// <summary>
        /// Takes the identifying parameters that the initialization reads into the summary. The
        /// picture follows the module type and is set before it, so the summary's refresh shows it.
        /// </summary>
        private void UpdateSummary(AdiParameter parameter)
        {
            if (!parameter.HasValidData)
                return;

            switch (parameter.Descriptor.Code)
            {
                case BksParameterCode.actual_user:
                    Summary.User = (BksUserLevel)(int)parameter.GetValue();
                    break;
                case BksParameterCode.ctrl_authority:
                    Summary.Authority = (BksControlAuthority)(int)parameter.GetValue();
                    break;
                case BksParameterCode.module_type:
                    BksGripperType type = (BksGripperType)(int)parameter.GetValue();
                    ImageSource = Bks.IsEGU(type) ? "/Pictures/EGU.png" : Bks.IsEGK(type) ? "/Pictures/EGK.png" : "/Pictures/EGI.png";
                    Summary.Type = type;
                    break;
                case BksParameterCode.sw_version_txt:
                    Summary.Firmware = parameter.GetText();
                    break;
                case BksParameterCode.fieldbus_type:
                    Summary.Fieldbus = (BksFieldbusType)(int)parameter.GetValue();
                    break;
            }
        }
    }
}
