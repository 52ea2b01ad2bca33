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
	/// Window to create or edit an instruction to pause execution.
	/// </summary>
	public partial class EditPauseExecution : ZoomableWindow {
		private InstructionPauseExecution instruction;
		/// <summary>
		/// Constructor including basic GUI intialization.
		/// </summary>
		/// <param name="title">Title of window.</param>
		public EditPauseExecution(string title) {
			InitializeComponent();
			// basic gui initialization
			Owner = MainWindow.Current;
			ZoomRatio = MainWindow.Current.ZoomRatio;
			Title = title;
			// init gui strings
			textBlockDelay.Text = Localizer.GetString(("Duration [ms]", "Dauer [ms]"));
			textEditDelay.HintEmpty = Localizer.GetString(("No input", "Keine Eingabe"));
			roundButtonOk.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_OK);
			roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
		}

		private void OnInputChanged(object sender, EventArgs e) {
			// uint.TryParse rejects empty text, negative numbers, fractions and values above
			// 4294967295 ms, which disables OK. The field then keeps the last valid instruction.
			if (roundButtonOk.IsEnabled = uint.TryParse(textEditDelay.Text, out uint delay)) {
				instruction = new InstructionPauseExecution(delay);
			}
		}

		private void OnRoundButtonClick(object sender, RoutedEventArgs e) {
			// Only OK sets DialogResult to true; Cancel closes through IsCancel.
			DialogResult = true;
		}

		/// <summary>
		/// Opens the window to edit an instruction.
		/// </summary>
		/// <param name="instruction">Instruction to be edited.</param>
		/// <param name="result">Parameter set by user input. "null" if user canceled.</param>
		/// <returns>True if a new instruction was created. False if dialogue was canceled.</returns>
		public bool EditInstruction(InstructionPauseExecution instruction, out ScriptInstruction result) {
			result = default;
			// store information
			this.instruction = instruction;
			// set GUI
			textEditDelay.Text = instruction.Delay.ToString();
			// modal execution of window
			if (MainWindow.ExecuteModal(this)) {
				result = this.instruction;
			}
			// Result stays null on cancel, giving false.
			return result != null;
		}
	}
}
