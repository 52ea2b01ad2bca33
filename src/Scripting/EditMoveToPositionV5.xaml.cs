using Melbevex.Controls;
using Selvinex.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Melbevex.Scripting {
	/// <summary>
	/// Window to create or edit an instructio to move to a certain position.
	/// </summary>
	public partial class EditMoveToPositionV5 : ZoomableWindow {
		private InstructionMoveToPositionV5 instruction;
		/// <summary>
		/// Constructor including basic GUI intialization.
		/// </summary>
		/// <param name="title">Title of window.</param>
		public EditMoveToPositionV5(string title) {
			InitializeComponent();
			// basic gui initialization
			Owner = MainWindow.Current;
			ZoomRatio = MainWindow.Current.ZoomRatio;
			Title = title;
			// init gui strings
			textBlockPosition.Text = Localizer.GetString(("Position [mm]", "Position [mm]"));
			dropDownPosition.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
			dropDownPosition.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
			dropDownPosition.Items.Add(Localizer.GetString(("Absolute position", "Absolute Position")));
			dropDownPosition.Items.Add(Localizer.GetString(("Relative position", "Relative Position")));
			textBlockVelocity.Text = Localizer.GetString(("Velocity [mm/s]", "Geschwindigkeit [mm/s]"));
			dropDownVelocity.Items.Add(Localizer.GetString(("Minimum", "Minimum")));
			dropDownVelocity.Items.Add(Localizer.GetString(("Maximum", "Maximum")));
			dropDownVelocity.Items.Add(Localizer.GetString(("Custom", "Benutzerdefiniert")));
			textEditPosition.HintEmpty = textEditVelocity.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
			textBlockGpe.Text = Localizer.GetString(Localizer.TEXT_CHECK_BOX_GPE);
			textBlockGpeHint.ToolTip = Localizer.GetString(Localizer.TEXT_TOOL_TIP_GPE_EXPLANATION);
			roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
			roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
		}

		private void OnInputChanged(object sender, EventArgs e) {
			// adjust gui states
			if (sender == dropDownPosition) {
				// Typed input applies only to Absolute (2) and Relative (3). A new selection
				// resets the text to 0, and Minimum/Maximum show the auto label, which is never
				// parsed.
				textEditPosition.Text = (textEditPosition.IsEnabled = dropDownPosition.SelectedIndex > 1) ? (0).ToString() : Localizer.GetString(("auto", "auto"));
			}
			else if (sender == dropDownVelocity) {
				textEditVelocity.Text = (textEditVelocity.IsEnabled = dropDownVelocity.SelectedIndex > 1) ? (0).ToString() : Localizer.GetString(("auto", "auto"));
			}
			// evaluate position
			double? position = null;
			// Minimum and Maximum are encoded as double.MinValue and double.MaxValue.
			// EditInstruction decodes exactly these values to indices 0 and 1, so the two must
			// stay in step.
			if (dropDownPosition.SelectedIndex == 0) {
				position = double.MinValue;
			}
			else if (dropDownPosition.SelectedIndex == 1) {
				position = double.MaxValue;
			}
			else if (double.TryParse(textEditPosition.Text, out double number)) {
				position = Utils.RoundDouble(number, 6);
			}
			// evaluate velocity
			double? velocity = null;
			if (dropDownVelocity.SelectedIndex == 0) {
				velocity = double.MinValue;
			}
			else if (dropDownVelocity.SelectedIndex == 1) {
				velocity = double.MaxValue;
			}
			else if (double.TryParse(textEditVelocity.Text, out double number)) {
				velocity = Utils.RoundDouble(number, 6);
			}
			// update and enable ok button if all information is available
			if (roundButtonOk.IsEnabled = position.HasValue && velocity.HasValue) {
				// The Gpe toggle is also wired to this handler, so toggling it rebuilds the
				// instruction with its current state.
				instruction = new InstructionMoveToPositionV5(position.Value, velocity.Value, dropDownPosition.SelectedIndex == 3, toggleBoxGpe.IsChecked);
			}
		}

		private void OnRoundButtonClick(object sender, RoutedEventArgs e) {
			DialogResult = true;
		}

		/// <summary>
		/// Opens the window to edit an instruction.
		/// </summary>
		/// <param name="instruction">Instruction to be edited.</param>
		/// <param name="result">Parameter set by user input. "null" if user canceled.</param>
		/// <returns>True if a new instruction was created. False if dialogue was canceled.</returns>
		public bool EditInstruction(InstructionMoveToPositionV5 instruction, out ScriptInstruction result) {
			result = default;
			// store information
			this.instruction = instruction;
			// set GUI
			if (instruction.Position == double.MinValue) {
				dropDownPosition.SelectedIndex = 0;
			}
			else if (instruction.Position == double.MaxValue) {
				dropDownPosition.SelectedIndex = 1;
			}
			else {
				// Set the text after the index, since the selection handler resets it to 0.
				dropDownPosition.SelectedIndex = instruction.Relative ? 3 : 2;
				textEditPosition.Text = instruction.Position.ToString();
			}
			if (instruction.Velocity == double.MinValue) {
				dropDownVelocity.SelectedIndex = 0;
			}
			else if (instruction.Velocity == double.MaxValue) {
				dropDownVelocity.SelectedIndex = 1;
			}
			else {
				dropDownVelocity.SelectedIndex = 2;
				textEditVelocity.Text = instruction.Velocity.ToString();
			}
			toggleBoxGpe.IsChecked = instruction.Gpe;
			// modal execution of window
			if (MainWindow.ExecuteModal(this)) {
				result = this.instruction;
			}
			// Cancel leaves result null, so this returns false.
			return result != null;
		}
	}
}
