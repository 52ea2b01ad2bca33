/*
 * Wraps a single ComboBox taken from the control's template and exposes it through its own
 * dependency properties and a SelectionChanged event. The constructor loads the style from
 * DropDown.xaml and applies the template at once, so OnApplyTemplate locates the inner combo box,
 * subscribes to its selection and focus events, and binds HasItems and IsDropDownOpen to it. Items
 * forwards straight to the combo box and is usable only after that step. MaxDropDownItems is
 * turned into a pixel limit stored in MaxDropDownHeight. Keyboard focus handlers set
 * IsFocusVisible only when focus arrives through navigation keys.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Selvinex.Common;

namespace Melbevex.Controls
{
    /// <summary>
    /// Interaction logic for DropDown.xaml
    /// </summary>
    public class DropDown : Control
    {
        /// <summary>
        /// Inner combo box, assigned in OnApplyTemplate; it stays null until the template has been
        /// applied, and Items throws while it is null.
        /// </summary>
        private ComboBox core;

        /// <summary>
        /// Gives direct access to the inner combo box's item collection, so items added here are
        /// added to the combo box itself.
        /// </summary>
        public System.Windows.Controls.ItemCollection Items => core.Items;

        // SelectedItem dependency property
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(DropDown));


        // SelectedIndex dependency property
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// The default of -1 follows the ComboBox convention for "nothing selected".
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(DropDown), new PropertyMetadata(-1));


        // Text dependency property
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(DropDown), new PropertyMetadata(string.Empty));


        // HintEmpty dependency property
        public string HintEmpty
        {
            get => (string)GetValue(HintEmptyProperty);
            set => SetValue(HintEmptyProperty, value);
        }

        public static readonly DependencyProperty HintEmptyProperty =
            DependencyProperty.Register(nameof(HintEmpty), typeof(string), typeof(DropDown));


        // HintUnselected dependency property
        public string HintUnselected
        {
            get => (string)GetValue(HintUnselectedProperty);
            set => SetValue(HintUnselectedProperty, value);
        }

        public static readonly DependencyProperty HintUnselectedProperty =
            DependencyProperty.Register(nameof(HintUnselected), typeof(string), typeof(DropDown));


        // IsFocusVisible dependency property
        public bool IsFocusVisible
        {
            get => (bool)GetValue(IsFocusVisibleProperty);
            // The setter is private, and only the keyboard focus handlers below change this value.
            private set => SetValue(IsFocusVisibleProperty, value);
        }

        public static readonly DependencyProperty IsFocusVisibleProperty =
            DependencyProperty.Register(nameof(IsFocusVisible), typeof(bool), typeof(DropDown));


        // MaxDropDownItems dependency property
        public int MaxDropDownItems
        {
            get => (int)GetValue(MaxDropDownItemsProperty);
            set => SetValue(MaxDropDownItemsProperty, value);
        }

        /// <summary>
        /// The default of int.MaxValue does not run the callback, so MaxDropDownHeight stays NaN
        /// until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownItemsProperty =
            DependencyProperty.Register(nameof(MaxDropDownItems), typeof(int), typeof(DropDown), new PropertyMetadata(
                int.MaxValue,
                (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    // Height per item is the measured text height rounded up plus 4, and 6 is
                    // added once. For example, a text height of 15.3 gives (16 + 4) × 10 + 6 = 206
                    // for 10 items. The product is computed in double, so large counts cannot
                    // overflow an int.
                    double maxDropDownHeight = (Math.Ceiling((d as DropDown).FormatText(d.ToString()).Height) + 4.0) * (int)e.NewValue + 6;
                    (d as DropDown).MaxDropDownHeight = (maxDropDownHeight > 0 && maxDropDownHeight < int.MaxValue) ? maxDropDownHeight : double.NaN;
                }));


        // MaxDropDownHeight dependency property
        public double MaxDropDownHeight
        {
            get => (double)GetValue(MaxDropDownHeightProperty);
            // Private setter: only the MaxDropDownItems callback writes this value.
            private set => SetValue(MaxDropDownHeightProperty, value);
        }

        public static readonly DependencyProperty MaxDropDownHeightProperty =
            DependencyProperty.Register(nameof(MaxDropDownHeight), typeof(double), typeof(DropDown), new PropertyMetadata(double.NaN));


        // HasItems dependency property
        public bool HasItems => (bool)GetValue(HasItemsProperty);

        /// <summary>
        /// Has no public setter; OnApplyTemplate binds it to the inner combo box's HasItems.
        /// </summary>
        public static readonly DependencyProperty HasItemsProperty =
            DependencyProperty.Register(nameof(HasItems), typeof(bool), typeof(DropDown));


        // IsHighlighted dependency property
        public bool IsHighlighted
        {
            get => (bool)GetValue(IsHighlightedProperty);
            set => SetValue(IsHighlightedProperty, value);
        }

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register(nameof(IsHighlighted), typeof(bool), typeof(DropDown));


        // IsDropDownOpen dependency property
        public bool IsDropDownOpen => (bool)GetValue(IsDropDownOpenProperty);

        /// <summary>
        /// Has no public setter; OnApplyTemplate binds it to the inner combo box's IsDropDownOpen.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(DropDown));


        // IsBorderVisible dependency property
        public bool IsBorderVisible
        {
            get => (bool)GetValue(IsBorderVisibleProperty);
            set => SetValue(IsBorderVisibleProperty, value);
        }

        public static readonly DependencyProperty IsBorderVisibleProperty =
            DependencyProperty.Register(nameof(IsBorderVisible), typeof(bool), typeof(DropDown), new PropertyMetadata(true));


        // HorizontalItemsAlignment dependency property
        public HorizontalAlignment HorizontalItemsAlignment
        {
            get => (HorizontalAlignment)GetValue(HorizontalItemsAlignmentProperty);
            set => SetValue(HorizontalItemsAlignmentProperty, value);
        }

        public static readonly DependencyProperty HorizontalItemsAlignmentProperty =
            DependencyProperty.Register(nameof(HorizontalItemsAlignment), typeof(HorizontalAlignment), typeof(DropDown), new PropertyMetadata(HorizontalAlignment.Left));


        // events

        public event EventHandler<EventArgs> SelectionChanged;


        // constructors
        public DropDown()
        {
            // The style must be assigned before ApplyTemplate so that the template containing the
            // combo box exists and core is set once construction finishes.
            Style = (Style)((ResourceDictionary)Application.LoadComponent(new Uri("/Melbevex;component/Controls/DropDown.xaml", UriKind.Relative)))[typeof(DropDown)];
            ApplyTemplate();
        }


        // overrides

        public override void OnApplyTemplate()
        {
            // find inner combo box and register event handler
            core = this.FindVisualChildren<ComboBox>().Single();
            // Single() throws unless the template holds exactly one ComboBox, so the template must
            // contain one and only one.
            core.SelectionChanged += OnSelectionChanged;
            core.GotKeyboardFocus += OnGotKeyboardFocus;
            core.LostKeyboardFocus += OnLostKeyboardFocus;

            // update dependency properties that are depending on the inner combo box
            Binding binding = new Binding(ItemsControl.HasItemsProperty.Name) { Source = core };
            // Binding to the combo box as Source keeps HasItems current whenever items are added
            // or removed through Items.
            SetBinding(HasItemsProperty, binding);

            binding = new Binding(ComboBox.IsDropDownOpenProperty.Name) { Source = core };
            SetBinding(IsDropDownOpenProperty, binding);

            // translate
            HintEmpty = Localizer.GetString(Localizer.TEXT_HINT_EMPTY);
            // The hints are translated only when the template is applied and are not refreshed
            // here on a later culture change.
            HintUnselected = Localizer.GetString(Localizer.TEXT_HINT_UNSELECTED);
        }


        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // raise notification event
            SelectionChanged?.Invoke(this, new EventArgs());
            // Marking the routed event handled stops the inner combo box's SelectionChanged from
            // bubbling further; outside code must listen to this control's own event instead.
            e.Handled = true;
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus counts as visible only if Tab or an arrow key is held when focus arrives, so
            // focus gained by mouse click leaves IsFocusVisible false.
            if (Keyboard.IsKeyDown(Key.Tab) || Keyboard.IsKeyDown(Key.Left) || Keyboard.IsKeyDown(Key.Right) || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Down))
            {
                IsFocusVisible = true;
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clears the indicator on any loss of focus, however the focus was gained.
            IsFocusVisible = false;
        }


        // public methods

        public bool SelectFirst()
        {
            // Returns false on an empty list and leaves SelectedIndex unchanged.
            if (Items.Count > 0)
            {
                SelectedIndex = 0;
                return true;
            }
            return false;
        }

        public bool SelectLast()
        {
            if (Items.Count > 0)
            {
                // With three items this sets SelectedIndex to 2.
                SelectedIndex = Items.Count - 1;
                return true;
            }
            return false;
        }
    }
}
