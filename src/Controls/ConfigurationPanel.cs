/*
 * Shows a device module's parameters as a searchable list in WPF, grouped or not, and lets the
 * user read, edit and write them. ConfigurationPanel builds one ConfigurationParameter wrapper per
 * module parameter on each module change. It places them in ConfigurationGroup lists: a first
 * group holding all parameters, and one group per AdiParameterGroup value. Each group's default
 * collection view filters on the wrapper's IsVisible flag, which UpdateAccessibility sets from
 * user level, fieldbus and the search text. Edits go to a clone in an edit window, and then to a
 * queued write task. UpdateView queues read requests in priority order for visible parameters that
 * have no data.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex.Controls
{
    /// <summary>
    /// One collapsible box holding a list of parameters, keyed by a nullable group; a null
    /// identifier marks the group that holds every parameter.
    /// </summary>
    public class ConfigurationGroup
    {
        #region Properties

        public AdiParameterGroup? Identifier { get; private set; }

        public ObservableCollection<ConfigurationParameter> Parameters { get; private set; }

        public ListBox List { get; private set; }

        public CollapsibleBox Container { get; private set; }
        #endregion
        #region Constructor/Destructor

        public ConfigurationGroup(AdiParameterGroup? identifier)
        {
            // Null selects the ungrouped group; it is also the key used for this group's stored
            // open/closed state.
            Identifier = identifier;

            Parameters = new ObservableCollection<ConfigurationParameter>();
            // The default view hides wrappers whose IsVisible is false. The view does not
            // re-filter by itself when IsVisible changes, so callers must call Refresh on it.
            CollectionViewSource.GetDefaultView(Parameters).Filter = (i) => (i as ConfigurationParameter).IsVisible;

            List = new ListBox() {
                ItemsSource = Parameters
            };

            // The box starts opened or closed from the setting stored for this identifier, so the
            // state persists across sessions.
            Container = new CollapsibleBox() {
                Mode = App.Settings.GetParameterGroupValue(identifier) ? CollapsibleBoxMode.Opened : CollapsibleBoxMode.Closed,
                Margin = new Thickness(0, 12, 0, 0),
                Content = List
            };
        }
        #endregion
    }

    /// <summary>
    /// Bindable wrapper around one AdiParameter. It caches display strings and flags, and each
    /// setter raises PropertyChanged only when the value actually differs.
    /// </summary>
    public class ConfigurationParameter : INotifyPropertyChanged
    {
        #region Fields

        private string name;
        private string text;
        private bool writable;
        private bool visible;
        private bool changed;
        #endregion
        #region Properties

        public AdiParameter Origin { get; private set; }

        public string ParameterName
        {
            get => name;
            private set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string TextValue
        {
            get => text;
            set
            {
                if (text != value)
                {
                    text = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsWritable
        {
            get => writable;
            set
            {
                if (writable != value)
                {
                    writable = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsVisible
        {
            get => visible;
            private set
            {
                if (visible != value)
                {
                    visible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set when the edited data differs from the parameter's snapshot. It is cleared on Escape,
        /// or by UpdateValue after the snapshot is refreshed.
        /// </summary>
        public bool IsChanged
        {
            get => changed;
            set
            {
                if (changed != value)
                {
                    changed = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Constructor/Destructor

        public ConfigurationParameter(AdiParameter origin)
        {
            Origin = origin;
            // Fills the name and text at once, so a new wrapper binds with current strings before
            // any culture change.
            RefreshStrings();
        }
        #endregion
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter raises the event
        /// for itself without a literal.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] String property = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));

        /// <summary>
        /// Re-reads name and value text from the parameter. It is called on culture change so that
        /// localized names and units update.
        /// </summary>
        public void RefreshStrings()
        {
            ParameterName = Origin.Descriptor.Name;
            TextValue = Origin.TextWithUnit;
        }

        /// <summary>
        /// Sets writability and visibility for the given user level, fieldbus and search filter.
        /// Both level checks depend on the enum order of BksUserLevel.
        /// </summary>
        public void UpdateAccessibility(BksUserLevel user, BksFieldbusType fieldbus, string filter)
        {
            IsWritable = Origin.Descriptor.Write <= user;

            // The actual_user and ctrl_authority parameters never show, whatever the user level or
            // filter. Other parameters need read access and relevance to the fieldbus.
            if (Origin.Descriptor.Code != BksParameterCode.actual_user &&
                Origin.Descriptor.Code != BksParameterCode.ctrl_authority &&
                Origin.Descriptor.Read <= user && Origin.IsRelevantForFieldbus(fieldbus))
            {
                // An empty filter shows every parameter that passed the access checks. The panel
                // trims the search input, so whitespace-only input also counts as empty.
                if (filter == string.Empty)
                {
                    IsVisible = true;
                }
                else
                {
                    // A case-insensitive substring match on either the hex code or the displayed
                    // name makes the parameter visible.
                    IsVisible = Origin.Descriptor.CodeAsHex.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                                                    ParameterName.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0;
                }
            }
            else
            {
                IsVisible = false;
            }
        }
    }

    public partial class ConfigurationPanel : UserControl, ILocalizable, IModuleItemControl
    {
        #region Fields

        private ModuleItem item;

        private ListBox selection;
        #endregion
        #region Properties

        /// <summary>
        /// Flat list of wrappers for the current module, sorted by code; the groups share these
        /// same wrapper instances.
        /// </summary>
        public List<ConfigurationParameter> Parameters { get; private set; }

        private readonly List<ConfigurationGroup> groups = new List<ConfigurationGroup>();

        /// <summary>
        /// Relies on the first group being the ungrouped one, as OnUserControlInitialized creates
        /// it first. With grouping on, every group but that one is returned; otherwise only that
        /// one.
        /// </summary>
        public List<ConfigurationGroup> VisibleGroups => toggleBoxGrouping.IsChecked ? groups.Skip(1).ToList() : groups.Take(1).ToList();
        #endregion
        #region Constructor/Destructor

        public ConfigurationPanel()
        {
            Parameters = new List<ConfigurationParameter>();

            InitializeComponent();

            Localizer.SubscribeCultureChange(this, true);
        }
        #endregion
        #region ILocalizable

        public void OnCultureChange()
        {
            // Menu captions and tooltips take their text from English/German pairs through the
            // Localizer.
            configurationReadMenu.Caption = Localizer.GetString(("Read", "Lesen"));
            configurationReadMenu.ToolTip = Localizer.GetString(("Read parameters", "Parameter lesen"));
            configurationWriteMenu.Caption = Localizer.GetString(("Write", "Schreiben"));
            configurationWriteMenu.ToolTip = Localizer.GetString(("Write parameters", "Parameter schreiben"));
            configurationPrintMenu.Caption = Localizer.GetString(("Print", "Drucken"));
            configurationPrintMenu.ToolTip = Localizer.GetString(("Print parameters", "Parameter drucken"));
            toggleBoxGrouping.Caption = Localizer.GetString(("Show parameter groups", "Parametergruppen anzeigen"));
            textBlockMetadataWarning.Text = Localizer.GetString(("Parameter metadata incomplete", "Parameter-Metadaten unvollständig"));
            textBlockMetadataWarningHint.ToolTip = Localizer.GetString((
                "The firmware version of the module is unknown to this version of the application.\nThe parameter metadata is therefore incomplete.\nThe presentation of the parameter values is restricted.",
                "Die Firmware-Version des Moduls ist dieser Version der Anwendung nicht bekannt.\nDie Parameter-Metadaten sind daher unvollständig.\nDie Darstellung der Parameterwerte ist eingeschränkt."));

            // Parameter names and units may depend on the culture, so every wrapper re-reads its
            // strings.
            Parameters.ForEach(i => i.RefreshStrings());

            foreach (var group in groups)
            {
                group.Container.Header = group.Identifier.HasValue ? Localizer.GetString(group.Identifier) : Localizer.GetString(("Ungrouped", "Ungruppierte"));

                // This reapplies filtering, which depends on the refreshed names, and recomputes
                // the box's visibility. It reads item.Summary, so a module must already have been
                // set.
                UpdateAccessibility(group);
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds every list for a new module. The order is: restore unsaved edits, rebuild
        /// wrappers with fresh snapshots, refill groups, then request missing data.
        /// </summary>
        public void OnModuleChange(ModuleItem item)
        {
            this.item = item;

            // Clearing the search first means the new module starts unfiltered.
            searchBox.Clear();

            // Wrappers still marked changed belong to the previous module; their parameters get
            // CopyDataFromSnapshot before the wrappers are discarded.
            Parameters.FindAll(i => i.IsChanged).ForEach(i => i.Origin.CopyDataFromSnapshot());
            Parameters.Clear();
            foreach (var p in item.Parameters.OrderBy(i => i.Descriptor.Code))
            {
                // The snapshot is taken here, so IsSnapshotAlike later compares edits against the
                // values as they were when the module was shown.
                p.CopyDataToSnapshot();
                Parameters.Add(new ConfigurationParameter(p));
            }

            foreach (var group in groups)
            {
                // The ungrouped group receives all parameters, and each other group receives those
                // whose descriptor group equals its identifier.
                group.Parameters.Clear();
                (group.Identifier.HasValue ? Parameters.FindAll(i => i.Origin.Descriptor.Group == group.Identifier) : Parameters).ForEach(i => group.Parameters.Add(i));
            }

            // The warning shows when no parameter carries any flag, which the UI text treats as
            // incomplete metadata. An empty parameter list also shows it, because TrueForAll is
            // true on empty input.
            dockPanelMetadataWarning.Visibility = item.Parameters.TrueForAll(i => i.Descriptor.Flags == AdiParameterFlags.NONE) ? Visibility.Visible : Visibility.Collapsed;

            UpdateView();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Past a width of 510 the three menus show captions at width 140; below it they drop
            // captions and shrink to 80.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 510, out Boolean captions))
            {
                Double width = captions ? 140 : 80;
                configurationReadMenu.Width = configurationWriteMenu.Width = configurationPrintMenu.Width = width;

                configurationReadMenu.IsCaptionVisible = configurationWriteMenu.IsCaptionVisible = configurationPrintMenu.IsCaptionVisible = captions;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Groups are built only at run time, so the designer shows no lists.
        /// </summary>
        private void OnUserControlInitialized(Object sender, EventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The stored grouping state is applied before the handler is attached, so loading
                // it does not write the setting back.
                toggleBoxGrouping.IsChecked = App.Settings.ParameterGrouping;
                toggleBoxGrouping.StateChanged += OnToggleBoxStateChanged;

                // The ungrouped group must come first, because VisibleGroups uses Skip(1) and
                // Take(1) on this order.
                groups.Add(CreateGroup());

                typeof(AdiParameterGroup).GetEnumValues().Cast<AdiParameterGroup>().ToList().ForEach(i => groups.Add(CreateGroup(i)));
            }
        }

        /// <summary>
        /// Finds the group whose box raised the event and stores its open state under the group's
        /// identifier.
        /// </summary>
        private void OnCollapsibleBoxCollapseChanged(Object sender, EventArgs e)
        {
            foreach (var group in groups)
            {
                if (group.Container == sender)
                {
                    App.Settings.SetParameterGroupValue(group.Identifier, group.Container.Mode == CollapsibleBoxMode.Opened);

                    if (group.Container.Mode == CollapsibleBoxMode.Closed)
                    {
                        // A closed box drops its selection, so Return or a double click cannot
                        // edit a hidden item.
                        group.List.SelectedItem = null;
                    }
                }
            }
        }

        private void OnListBoxPreviewKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return acts like a double click; the event args are null, and the double-click
                // handler does not use them.
                OnListBoxMouseDoubleClick(sender, null);
            }
            else if (e.Key == Key.Escape)
            {
                // Escape calls CopyDataFromSnapshot on each selected parameter, refreshes its text
                // and clears its changed mark. Nothing is sent to the device.
                foreach (var item in (sender as ListBox).SelectedItems)
                {
                    (item as ConfigurationParameter).Origin.CopyDataFromSnapshot();
                    (item as ConfigurationParameter).TextValue = (item as ConfigurationParameter).Origin.TextWithUnit;
                    (item as ConfigurationParameter).IsChanged = false;
                }
            }
            else if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && (sender as ListBox).SelectedItems.Count > 0)
            {
                // Ctrl+C copies the selected parameters in code order, one line each with hex
                // code, name and value text.
                StringBuilder builder = new StringBuilder();
                foreach (var parameter in (sender as ListBox).SelectedItems.Cast<ConfigurationParameter>().OrderBy(i => i.Origin.Descriptor.Code))
                {
                    builder.AppendLine(Strings.WordSequence(parameter.Origin.Descriptor.CodeAsHex, parameter.ParameterName, parameter.TextValue));
                }

                Clipboard.SetDataObject(builder.ToString(), true);
            }
        }

        /// <summary>
        /// Edits the selected item of the list that last changed selection, not necessarily the
        /// sender.
        /// </summary>
        private void OnListBoxMouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            if (selection != null && selection.SelectedItem != null)
            {
                ConfigurationParameter parameter = selection.SelectedItem as ConfigurationParameter;
                // The edit window receives a clone, so cancelling leaves the original data
                // untouched; only confirmed bytes are assigned back.
                if (ParameterEditWindow.EnterValue(parameter.Origin.Clone(), out Byte[] data))
                {
                    parameter.Origin.Data = data;
                    parameter.TextValue = parameter.Origin.TextWithUnit;

                    // IsChanged takes the comparison result. A write task is queued only when the
                    // new data differs from the snapshot, so re-entering the same value sends
                    // nothing.
                    if ((parameter.IsChanged = !parameter.Origin.IsSnapshotAlike))
                    {
                        new BksTaskWriteParameter(item, parameter.Origin).Enqueue();
                    }
                }
            }
        }

        private void OnListBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // Only one list across all groups keeps a selection: selecting in one list clears the
            // previously active one.
            if (selection != null && selection != sender)
            {
                selection.SelectedItems.Clear();
            }

            selection = sender as ListBox;
        }

        private void OnSearchBoxInputChanged(Object sender, EventArgs e) => groups.ForEach(i => UpdateAccessibility(i));

        /// <summary>
        /// Stores the choice, clears selections and shows only the boxes for the chosen mode that
        /// have visible items. Unlike UpdateAccessibility, it does not refresh the view filter.
        /// </summary>
        private void OnToggleBoxStateChanged(Object sender, EventArgs e)
        {
            App.Settings.ParameterGrouping = toggleBoxGrouping.IsChecked;

            foreach (var group in groups)
            {
                group.List.SelectedItem = null;
                group.Container.Visibility = CollectionViewSource.GetDefaultView(group.Parameters).IsEmpty ||
                    (toggleBoxGrouping.IsChecked ? !group.Identifier.HasValue : group.Identifier.HasValue) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void OnItemToolTipOpening(Object sender, ToolTipEventArgs e)
        {
            // The sender is an element inside the item template, so its templated parent is the
            // ListBoxItem that holds the wrapper.
            ConfigurationParameter parameter = ((sender as FrameworkElement).TemplatedParent as ListBoxItem).Content as ConfigurationParameter;
            String note = "Code: " + parameter.Origin.Descriptor.CodeAsHex +
                            "\nName: " + parameter.ParameterName +
                            "\n" + Localizer.GetString(("Read access", "Leserechte")) + ": " + (parameter.Origin.Descriptor.Read != BksUserLevel.NO_ACCESS ? parameter.Origin.Descriptor.Read.ToString() : Localizer.GetString(("None", "Keine"))) +
                            "\n" + Localizer.GetString(("Write access", "Schreibrechte")) + ": " + (parameter.Origin.Descriptor.Write != BksUserLevel.NO_ACCESS ? parameter.Origin.Descriptor.Write.ToString() : Localizer.GetString(("None", "Keine"))) +
                            "\n" + Localizer.GetString(("Value", "Wert")) + ": " + parameter.TextValue;
            if (parameter.Origin.Descriptor.Flags.HasFlag(AdiParameterFlags.REBOOT))
            {
                note += "\n\n" + Localizer.GetString(("Reboot required on change", "Neustart bei Änderung erforderlich"));
            }

            if (parameter.Origin.Descriptor.Code == BksParameterCode.statistics && parameter.Origin.HasValidData)
            {
                note += "\n";

                var index = 0; var values = typeof(BksStatisticsCounter).GetEnumValues();
                foreach (BksStatisticsCounter counter in values)
                {
                    if (index < parameter.Origin.Descriptor.Elements[0].Quantity)
                    {
                        note += String.Format("\n{0:D2}: {1} = {2}", index + 1, Localizer.GetString(counter), parameter.Origin.GetValue(0, index));
                    }

                    ++index;
                }
            }

            (sender as FrameworkElement).ToolTip = note;
        }
        #endregion
        /// <summary>
        /// Creates a group, wires the list and box events to this panel, and appends its box to the
        /// stack panel, so screen order follows creation order.
        /// </summary>
        private ConfigurationGroup CreateGroup(AdiParameterGroup? identifier = null)
        {
            ConfigurationGroup group = new ConfigurationGroup(identifier);
            group.List.PreviewKeyDown += OnListBoxPreviewKeyDown;
            group.List.MouseDoubleClick += OnListBoxMouseDoubleClick;
            group.List.SelectionChanged += OnListBoxSelectionChanged;
            group.Container.CollapseChanged += OnCollapsibleBoxCollapseChanged;
            stackPanelGroups.Children.Add(group.Container);

            return group;
        }

        /// <summary>
        /// Recomputes every wrapper's accessibility for the group, using OPERATOR and Unknown
        /// fieldbus when the module summary lacks a value.
        /// </summary>
        private void UpdateAccessibility(ConfigurationGroup group)
        {
            foreach (var parameter in group.Parameters)
            {
                parameter.UpdateAccessibility(item.Summary.User.GetValueOrDefault(BksUserLevel.OPERATOR),
                                               item.Summary.Fieldbus.GetValueOrDefault(BksFieldbusType.Unknown),
                                                                        searchBox.Input.Trim());
            }

            var view = CollectionViewSource.GetDefaultView(group.Parameters);
            // Refresh is required because the filter reads IsVisible, which changed above without
            // the view noticing.
            view.Refresh();

            // A box is collapsed when its filtered list is empty, or when it does not belong to
            // the current mode: only the ungrouped box shows with grouping off, and only named
            // groups show with grouping on.
            group.Container.Visibility = view.IsEmpty || 
                    (toggleBoxGrouping.IsChecked ? !group.Identifier.HasValue : group.Identifier.HasValue) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Reapplies accessibility, then queues read requests for visible parameters whose data is
        /// still null.
        /// </summary>
        public void UpdateView()
        {
            groups.ForEach(i => UpdateAccessibility(i));

            var queue = Parameters.FindAll(i => i.IsVisible && i.Origin.Data == null);
            if (App.Settings.ParameterGrouping)
            {
                // With grouping on, the queue follows screen order by group. OrderBy is stable, so
                // code order stays within each group.
                queue = queue.OrderBy(i => i.Origin.Descriptor.Group).ToList();
            }

            BksParameterCode[] highPriorityCodes = {
                BksParameterCode.max_pos, BksParameterCode.min_pos,
                BksParameterCode.max_vel, BksParameterCode.max_grp_vel, BksParameterCode.min_vel,
                BksParameterCode.grp_pos_margin,
                BksParameterCode.max_grp_force, BksParameterCode.min_grp_force
            };

            // Walking backwards and inserting at the front keeps the array's order. For example,
            // with max_pos and min_pos queued, min_pos goes to the front first, then max_pos goes
            // in front of it.
            for (Int32 index = highPriorityCodes.Length - 1; index >= 0; --index)
            {
                var parameter = queue.Find(j => j.Origin.Descriptor.Code == highPriorityCodes[index]);
                if (parameter != null)
                {
                    queue.Remove(parameter);
                    queue.Insert(0, parameter);
                }
            }

            BksParameterCode[] lowPriorityCodes = {
                BksParameterCode.firmware_path,
                BksParameterCode.reset_reasons,
                BksParameterCode.statistics,
                BksParameterCode.internal_params,
                BksParameterCode.sys_msg_buffer,
                BksParameterCode.dbg_msg_buffer,
                BksParameterCode.build_info,
            };

            // These are moved to the end in array order, so bulky or diagnostic parameters are
            // requested last.
            foreach (var code in lowPriorityCodes)
            {
                var parameter = queue.Find(i => i.Origin.Descriptor.Code == code);
                if (parameter != null)
                {
                    queue.Remove(parameter);
                    queue.Add(parameter);
                }
            }

            queue.ForEach(i => item.AddParameterRequest(i.Origin));
        }

        /// <summary>
        /// Takes a new snapshot of the parameter with this code, clears its changed mark and
        /// refreshes its text. An unknown code is ignored.
        /// </summary>
        public void UpdateValue(BksParameterCode code)
        {
            var parameter = Parameters.Find(i => i.Origin.Descriptor.Code == code);
            if (parameter != null)
            {
                parameter.Origin.CopyDataToSnapshot();
                parameter.IsChanged = false;
                parameter.TextValue = parameter.Origin.TextWithUnit;
            }
        }
    }
}
