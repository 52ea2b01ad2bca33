/*
 * Provides a modal dialog that edits only the movement direction of a jog-to-block instruction.
 * EditInstruction preselects the direction from the given instruction, and OnInputChanged builds a
 * new instruction from the selection and enables OK when a direction is chosen.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Melbevex.Controls;
using Selvinex.Common;

namespace Melbevex.Scripting
{
    /// <summary>
    /// Interaction logic for EditJogToBlock.xaml
    /// </summary>
    public partial class EditJogToBlock : ZoomableWindow
    {
        /// <summary>
        /// Holds the passed-in instruction until OnInputChanged replaces it; EditInstruction
        /// returns it on confirmation.
        /// </summary>
        InstructionJogToBlock instruction;

        public EditJogToBlock(string title)
        {
            InitializeComponent();

            Owner = MainWindow.Current;
            ZoomRatio = MainWindow.Current.ZoomRatio;

            Title = title;

            textBlockDirection.Text =
                Localizer.GetString(("Movement direction", "Bewegungsrichtung"));
            dropDownDirection.Items.Add(
                Localizer.GetString(("positive", "positiv")));
            dropDownDirection.Items.Add(
                Localizer.GetString(("negative", "negativ")));

            roundButtonOk.Caption =
                Localizer.GetString((Localizer.TEXT_BUTTON_OK));
            roundButtonCancel.Caption =
                Localizer.GetString((Localizer.TEXT_BUTTON_CANCEL));
        }

        private void OnInputChanged(object sender, EventArgs e)
        {
            // Any selection (index 0 or greater) is valid; index 0 means positive and creates an
            // instruction with Positive true.
            if (roundButtonOk.IsEnabled = dropDownDirection.SelectedIndex >= 0)
            {
                instruction = new InstructionJogToBlock(dropDownDirection.SelectedIndex == 0);
            }
        }

        private void OnRoundButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public bool EditInstruction(InstructionJogToBlock instruction, out ScriptInstruction result)
        {
            result = null;
            this.instruction = instruction;

            dropDownDirection.SelectedIndex = instruction.Positive ? 0 : 1;

            // Modal dialog
            if (MainWindow.ExecuteModal(this))
            {
                // Without a valid change this is the original instruction object passed to
                // EditInstruction.
                result = this.instruction;
            }

            return result != null;
        }
    }
}
