/*
 * Gives the script list a round button whose context menu loads or saves its instructions as
 * script files. On Loaded the button finds its enclosing ScriptProgram, and each click sets which
 * menu items are enabled from that program's state before the menu is shown. Both menu items share
 * one click handler. It opens a file dialog, stores the chosen folder in the settings, passes the
 * file to ScriptInstruction.Load or Save, and shows any exception in a message window.
 */
using Microsoft.Win32;
using Melbevex.Controls;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Scripting
{
    public partial class ScriptFileMenu : RoundButton, Selvinex.Common.ILocalizable
    {
        /// <summary>
        /// Set on Loaded. The click handlers use it without a null check, so Loaded must have run
        /// before any click.
        /// </summary>
        private ScriptProgram scriptProgram;

        public ScriptFileMenu()
        {
            InitializeComponent();
            Selvinex.Common.Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            // Each tuple holds the English and the German text. The trailing dots are trimmed
            // later to build the dialog titles.
            this.menuItemLoad.Header = Selvinex.Common.Localizer.GetString(("Load from file...", "Aus Datei laden..."));
            this.menuItemSave.Header = Selvinex.Common.Localizer.GetString(("Save to file...", "In Datei speichern..."));
        }

        private void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Skipped in the designer, so the logical tree is not searched at design time.
                this.scriptProgram = this.FindLogicalParent<ScriptProgram>();
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Loading replaces the instructions, so it is offered only while the program is not
            // running. Saving needs at least one item in the list.
            this.menuItemLoad.IsEnabled = this.scriptProgram.IsNotRunning;
            this.menuItemSave.IsEnabled = this.scriptProgram.listBox.HasItems;
            this.ShowContextMenu();
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // With the extension scrx, the English filter reads "Script files (*.scrx)|*.scrx".
            // Both dialogs use it.
            string filter = Selvinex.Common.Localizer.GetString(("Script files (*.{0})|*.{0}", "Skript Dateien (*.{0})|*.{0}"), ScriptInstruction.FILE_EXTENSION);
            if (sender == this.menuItemLoad)
            {
                OpenFileDialog dialog = new OpenFileDialog()
                {
                    Title = this.menuItemLoad.Header.ToString().TrimEnd('.'),
                    DefaultExt = ScriptInstruction.FILE_EXTENSION,
                    Filter = filter,
                    InitialDirectory = App.Settings.ScriptPath,
                };
                if (MainWindow.ExecuteModal(dialog))
                {
                    // The folder is stored as soon as a file is chosen, so it is remembered even
                    // if reading the file then fails.
                    App.Settings.ScriptPath = Path.GetDirectoryName(dialog.FileName);
                    try
                    {
                        // Load runs before SetInstructions, so a file that throws while parsing
                        // leaves the current list untouched.
                        this.scriptProgram.SetInstructions(ScriptInstruction.Load(dialog.FileName));
                    }
                    catch (Exception ex)
                    {
                        MessageWindow.ShowException(dialog.Title, ex);
                    }
                }
            }
            else if (sender == this.menuItemSave)
            {
                SaveFileDialog dialog = new SaveFileDialog()
                {
                    Title = this.menuItemSave.Header.ToString().TrimEnd('.'),
                    DefaultExt = ScriptInstruction.FILE_EXTENSION,
                    Filter = filter,
                    InitialDirectory = App.Settings.ScriptPath,
                };
                if (MainWindow.ExecuteModal(dialog))
                {
                    App.Settings.ScriptPath = Path.GetDirectoryName(dialog.FileName);
                    try
                    {
                        // Writes the instructions in list order. The confirmation appears only
                        // when Save returned without throwing.
                        ScriptInstruction.Save(dialog.FileName, this.scriptProgram.GetInstructions());
                        MessageWindow.ShowMessage(
                            Selvinex.Common.Localizer.GetString(("The script saved in the file\n{0}", "Der Skript gespeichert in der Datei\n{0}"), dialog.FileName),
                            dialog.Title,
                            MessageWindowPicture.Information,
                            MessageWindowButtons.Ok,
                            MessageWindowResult.Ok
                        );
                    }
                    catch (Exception ex)
                    {
                        MessageWindow.ShowException(dialog.Title, ex);
                    }
                }
            }
        }
    }
}
