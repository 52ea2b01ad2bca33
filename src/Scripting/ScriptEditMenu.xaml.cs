/*
 * Provides the round button that opens the edit context menu of the surrounding ScriptProgram.
 * Each click rebuilds the Add submenu with fresh template instructions. It also enables the edit
 * and remove entries according to the program's selection and running state. A chosen template is
 * edited in a dialog if it has settings, then handed to the program. Menu headers are refreshed
 * whenever the culture changes.
 */
using Melbevex.Controls;
using Selvinex.Common;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Scripting
{
    public partial class ScriptEditMenu : RoundButton, ILocalizable
    {
        /// <summary>
        /// Found as the logical parent once the button has loaded. It is not looked up in design
        /// mode.
        /// </summary>
        private ScriptProgram scriptProgram;

        public ScriptEditMenu()
        {
            InitializeComponent();
            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            menuItemAdd.Header = Localizer.GetString(("Add instruction", "Anweisung hinzufügen"));
            menuItemEditSelected.Header = Localizer.GetString(("Edit selected", "Selektierte editieren"));
            menuItemEditSelected.InputGestureText = Localizer.GetString(("Dbl-Clck", "Dbl-Clck"));
            menuItemRemoveSelected.Header = Localizer.GetString(("Remove selected", "Selektierte entfernen"));
            menuItemRemoveSelected.InputGestureText = Localizer.GetString(("Del", "Entf"));
            menuItemRemoveAll.Header = Localizer.GetString(("Remove all", "Alle entfernen"));
        }

        private void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                scriptProgram = VisualUtils.FindLogicalParent<ScriptProgram>(this);
            }
        }

        /// <summary>
        /// The Add submenu is rebuilt on every opening, so each menu item carries a new default
        /// instruction instance as its template.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            menuItemAdd.Items.Clear();
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionSetOperational()));
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionMoveToPositionV5()));
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionGripWorkpieceV5()));
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionReleaseWorkpiece()));
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionJogToBlockV52()));
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionSetControlOutputV5()));
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionWaitForStatus()));
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionSetNumericParameter()));
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionAssertNumericParameter()));
            // The authority instruction is offered only when the target item's version has a major
            // number of at least 5.
            if (VisualUtils.FindLogicalParent<TargetOperation>(this).Item.Summary.Version.Major >= 5)
            {
                menuItemAdd.Items.Add(CreateInstructionItem(new InstructionAcquireAuthority()));
            }
            menuItemAdd.Items.Add(new Separator());
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionGoToLine()));
            menuItemAdd.Items.Add(CreateInstructionItem(new InstructionPauseExecution()));

            // Every entry is disabled while the program is running. Editing also needs a selected
            // item, removing selected entries needs a selection, and removing all needs at least
            // one item.
            menuItemAdd.IsEnabled = scriptProgram.IsNotRunning;
            menuItemEditSelected.IsEnabled = scriptProgram.listBox.SelectedItem != null && scriptProgram.IsNotRunning;
            menuItemRemoveSelected.IsEnabled = scriptProgram.listBox.SelectedItems.Count > 0 && scriptProgram.IsNotRunning;
            menuItemRemoveAll.IsEnabled = scriptProgram.listBox.HasItems && scriptProgram.IsNotRunning;
            VisualUtils.ShowContextMenu(this);
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (sender == menuItemEditSelected)
            {
                scriptProgram.EditSelectedEntry();
            }
            else if (sender == menuItemRemoveSelected)
            {
                scriptProgram.RemoveSelectedEntries();
            }
            else if (sender == menuItemRemoveAll)
            {
                scriptProgram.ClearAll();
            }
        }

        private void OnInstructionItemClick(object sender, RoutedEventArgs e)
        {
            var instruction = (sender as MenuItem).Tag as ScriptInstruction;
            var item = VisualUtils.FindLogicalParent<TargetOperation>(this).Item;
            // Instructions without settings are added as they are. Otherwise the template is
            // converted for the target item and opened in the editor, and only an accepted edit
            // adds the edited instance returned through the out parameter.
            if (!instruction.HasSettings || ScriptInstruction.Edit(item, true, ScriptInstruction.Convert(item, instruction), out instruction))
            {
                scriptProgram.AddInstruction(instruction);
            }
        }

        private MenuItem CreateInstructionItem(ScriptInstruction instruction)
        {
            // A trailing ellipsis in the header marks instructions that open the settings editor
            // before being added.
            var menuItem = new MenuItem
            {
                Header = Localizer.GetString(instruction.Identifier) + (instruction.HasSettings ? "..." : string.Empty),
                Tag = instruction
            };
            menuItem.Click += OnInstructionItemClick;
            return menuItem;
        }
    }
}
