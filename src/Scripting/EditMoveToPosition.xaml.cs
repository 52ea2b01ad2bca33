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
	public partial class EditMoveToPosition : ZoomableWindow {
		private InstructionMoveToPosition instruction;
		/// <summary>
		/// Constructor including basic GUI intialization.
		/// </summary>
		/// <param name="title">Title of window.</param>
		public EditMoveToPosition(string title) {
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
			roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
			roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
		}

		private void OnInputChanged(object sender, EventArgs e) {
			// adjust gui states
			if (sender == dropDownPosition) {
				// Only Absolute (2) and Relative (3) take typed input. Changing the drop-down
				// resets the text to 0, and Minimum/Maximum show the auto label, which is never
				// parsed.
				textEditPosition.Text = (textEditPosition.IsEnabled = dropDownPosition.SelectedIndex > 1) ? (0).ToString() : Localizer.GetString(("auto", "auto"));
			}
			else if (sender == dropDownVelocity) {
				textEditVelocity.Text = (textEditVelocity.IsEnabled = dropDownVelocity.SelectedIndex > 1) ? (0).ToString() : Localizer.GetString(("auto", "auto"));
			}
			// evaluate position
			double? position = null;
			// Minimum and Maximum are stored as double.MinValue and double.MaxValue.
			// EditInstruction maps exactly these values back to indices 0 and 1, so both places
			// must use the same sentinels.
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
				instruction = new InstructionMoveToPosition(position.Value, velocity.Value, dropDownPosition.SelectedIndex == 3);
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
		public bool EditInstruction(InstructionMoveToPosition instruction, out ScriptInstruction result) {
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
				// The text is written after the index because the selection handler resets it to
				// 0.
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
			// modal execution of window
			if (MainWindow.ExecuteModal(this)) {
				result = this.instruction;
			}
			// Result stays null when the dialog is cancelled, which gives false.
			return result != null;
		}
	}
}
