/*
 * A modal editor for the value of a single parameter. A parameter with one boolean element or one
 * enumerated element is edited through a drop-down, and any other through a text box. Each edit is
 * written straight into the passed parameter through SetText or SetValue, and an exception from
 * those calls disables the write button. On acceptance the parameter's Data bytes become Input,
 * which EnterValue hands back to its caller. Because edits go into the parameter as they are made,
 * it holds the last accepted input even if the dialog is cancelled.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.Windows;

namespace Melbevex.Controls
{
    public partial class ParameterEditWindow : ZoomableWindow
    {
        private readonly AdiParameter parameter;
        public byte[] Input { get; private set; }

        private ParameterEditWindow(AdiParameter parameter)
        {
            this.parameter = parameter;
            this.InitializeComponent();
            Owner = MainWindow.Current;
            ZoomRatio = MainWindow.Current.ZoomRatio;
            Title = Strings.WordSequence(parameter.Descriptor.CodeAsHex, parameter.Descriptor.Name);
            // When the parameter has units they appear in the label, otherwise a plain value label
            // is used.
            textBlock.Text = parameter.GetUnits() != string.Empty ? Localizer.GetString(Localizer.TEXT_LABEL_VALUE_WITH_UNIT, parameter.GetUnits()) : Localizer.GetString(Localizer.TEXT_LABEL_VALUE);
            roundButtonOk.Caption = Localizer.GetString(("Write", "Schreiben"));
            roundButtonCancel.Caption = Localizer.GetString(Localizer.TEXT_BUTTON_CANCEL);
            if (parameter.Descriptor.Elements.Length == 1 && parameter.Descriptor.Elements[0].Type == Selvinex.IO.JsonSocketDataType.BOOL)
            {
#pragma warning disable CS0618
                textEdit.Visibility = Visibility.Hidden;
                // False is added first as 0 and true second as 1, so an item's index equals its
                // value.
                dropDown.Items.Add(new NamedValue<int>(Convert.ToInt32(false), Localizer.GetBooleanString(false)));
                dropDown.Items.Add(new NamedValue<int>(Convert.ToInt32(true), Localizer.GetBooleanString(true)));
                if (parameter.HasValidData)
                    dropDown.SelectedIndex = (int)parameter.GetValue();
#pragma warning restore CS0618
            }
            else if (parameter.Descriptor.Elements.Length == 1 && parameter.Descriptor.Elements[0].Enumeration.Length != 0)
            {
#pragma warning disable CS0618
                textEdit.Visibility = Visibility.Hidden;
                foreach (NamedValue<int> namedValue in parameter.Descriptor.Elements[0].Enumeration)
                {
                    dropDown.Items.Add(namedValue);
                    // Each entry whose value matches the current one is selected, so with
                    // duplicate values the last match is the one that stays selected.
                    if (parameter.HasValidData && parameter.GetValue() == namedValue.Value)
                        dropDown.SelectedIndex = dropDown.Items.Count - 1;
                }
#pragma warning restore CS0618
            }
            else
            {
                dropDown.Visibility = Visibility.Hidden;
                if (parameter.HasValidData)
                    textEdit.Text = parameter.GetText();
                // Selecting the whole text means typing replaces the shown value.
                textEdit.SelectAll();
            }
            SourceInitialized += delegate
            {
                // Once the window exists, focus moves to its first focusable control so input can
                // begin right away.
                MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            };
        }

        private void OnTextEditTextChanged(object sender, EventArgs e)
        {
            try
            {
                parameter.SetText(textEdit.Text);
                roundButtonOk.IsEnabled = true;
            }
            catch
            {
                roundButtonOk.IsEnabled = false;
            }
        }

        private void OnDropDownSelectionChanged(object sender, EventArgs e)
        {
            // A cleared selection is ignored and leaves the button state unchanged.
            if (dropDown.SelectedItem != null)
            {
                try
                {
                    parameter.SetValue((dropDown.SelectedItem as NamedValue<int>).Value);
                    roundButtonOk.IsEnabled = true;
                }
                catch
                {
                    roundButtonOk.IsEnabled = false;
                }                
            }
        }

        private void OnButtonClickOk(object sender, RoutedEventArgs e)
        {
            Input = parameter.Data;
            DialogResult = true;
        }

        /// <summary>
        /// The result is null after a cancel, so the method returns true only when the dialog was
        /// accepted and the parameter's Data was not null.
        /// </summary>
        public static bool EnterValue(AdiParameter parameter, out byte[] result)
        {
            result = null;
            var parameterEditWindow = new ParameterEditWindow(parameter);
            if (MainWindow.ExecuteModal(parameterEditWindow))
                result = parameterEditWindow.Input;
            return result != null;
        }
    }
}
