/*
 * Wraps a single templated TextBox as a control with its own bindable properties and events. The
 * constructor loads the style from XAML and applies the template, which finds the inner box and
 * subscribes to it. Edits made in the inner box are copied into Text, refresh IsTextEmpty, and
 * raise TextChanged. Enter and Escape become separate events. The focus handlers keep HasFocus and
 * IsFocusVisible current, and select all text only when focus arrived by keyboard navigation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melbevex.Controls
{
    public class TextEdit : Control
    {
        /// <summary>
        /// OnTextChanged copies the inner box's text into this property on every edit; IsTextEmpty
        /// is computed from that copied value.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextEdit), new PropertyMetadata(string.Empty));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }

        /// <summary>
        /// Raised after Text and IsTextEmpty are updated, so handlers already see the new state.
        /// </summary>
        public event EventHandler<EventArgs> TextChanged;

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextEdit),
                new PropertyMetadata(TextWrapping.NoWrap));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(TextEdit),
                new PropertyMetadata(int.MaxValue));

        public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }

        public static readonly DependencyProperty HintEmptyProperty =
            DependencyProperty.Register("HintEmpty", typeof(string), typeof(TextEdit), new PropertyMetadata(string.Empty));

        public string HintEmpty { get { return (string)GetValue(HintEmptyProperty); } set { SetValue(HintEmptyProperty, value); } }

        /// <summary>
        /// Follows keyboard focus of the inner TextBox rather than of this control; only the focus
        /// handlers below write it.
        /// </summary>
        public static readonly DependencyProperty HasFocusProperty =
            DependencyProperty.Register("HasFocus", typeof(bool), typeof(TextEdit));

        public bool HasFocus
        {
            get { return (bool)GetValue(HasFocusProperty); }
            private set { SetValue(HasFocusProperty, value); }
        }

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(TextEdit));

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Starts true to match the empty default Text, then is recomputed on every text change.
        /// </summary>
        public static readonly DependencyProperty IsTextEmptyProperty =
            DependencyProperty.Register("IsTextEmpty", typeof(bool), typeof(TextEdit),
                new PropertyMetadata(true));

        public bool IsTextEmpty
        {
            get { return (bool)GetValue(IsTextEmptyProperty); }
            private set { SetValue(IsTextEmptyProperty, value); }
        }

        /// <summary>
        /// Becomes true only when focus arrives while Tab or an arrow key is held, so a mouse click
        /// sets HasFocus but leaves this false.
        /// </summary>
        public static readonly DependencyProperty IsFocusVisibleProperty =
            DependencyProperty.Register("IsFocusVisible", typeof(bool), typeof(TextEdit));

        public bool IsFocusVisible
        {
            get { return (bool)GetValue(IsFocusVisibleProperty); }
            private set { SetValue(IsFocusVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsBorderVisibleProperty =
            DependencyProperty.Register("IsBorderVisible", typeof(bool), typeof(TextEdit),
                new PropertyMetadata(true));

        public bool IsBorderVisible
        {
            get { return (bool)GetValue(IsBorderVisibleProperty); }
            set { SetValue(IsBorderVisibleProperty, value); }
        }

        public static readonly DependencyProperty HorizontalTextAlignmentProperty =
            DependencyProperty.Register("HorizontalTextAlignment", typeof(HorizontalAlignment), typeof(TextEdit),
                new PropertyMetadata(HorizontalAlignment.Left));

        public HorizontalAlignment HorizontalTextAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }

        public static readonly DependencyProperty VerticalTextAlignmentProperty =
            DependencyProperty.Register("VerticalTextAlignment", typeof(VerticalAlignment), typeof(TextEdit),
                new PropertyMetadata(VerticalAlignment.Top));

        public VerticalAlignment VerticalTextAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalTextAlignmentProperty); }
            set { SetValue(VerticalTextAlignmentProperty, value); }
        }

        /// <summary>
        /// Each event starts with an empty handler, so raising it has a target even when nobody has
        /// subscribed.
        /// </summary>
        public event EventHandler<EventArgs> EnterKeyDown =
            new EventHandler<EventArgs>((sender, e) => { });
        public event EventHandler<EventArgs> EscapeKeyDown =
            new EventHandler<EventArgs>((sender, e) => { });

        public TextEdit()
        {
            // Takes the style keyed by this type from the control's XAML dictionary; applying the
            // template right away sets core before any caller reaches SelectAll.
            Style = (Style)((ResourceDictionary)Application.LoadComponent(new Uri(
                "/Melbevex;component/Controls/TextEdit.xaml", UriKind.Relative)))[typeof(TextEdit)];
            ApplyTemplate();
        }

        /// <summary>
        /// The TextBox from the template, set in OnApplyTemplate; until then it is null and
        /// SelectAll would fail.
        /// </summary>
        private TextBox core;

        public override void OnApplyTemplate()
        {
            // Single throws if the template holds no TextBox or more than one, so the template
            // must contain exactly one.
            core = VisualUtils.FindVisualChildren<TextBox>(this).Single();
            core.TextChanged += OnTextChanged;
            core.KeyDown += OnKeyDown;
            core.GotKeyboardFocus += OnGotKeyboardFocus;
            core.LostKeyboardFocus += OnLostKeyboardFocus;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs only when Text already equals the new content; the caret index requested is
            // past any real text, which sends it to the end. Example: Text "ab" and box now "abc"
            // are unequal, so the caret stays where it is.
            if (Text == core.Text)
                core.CaretIndex = int.MaxValue;
            // Copies the box text into Text first, then tests that same value, so "" and null both
            // count as empty.
            IsTextEmpty = string.IsNullOrEmpty(Text = core.Text);
            TextChanged?.Invoke(this, new EventArgs());
            // Marking the routed event handled stops the inner box's change from bubbling further;
            // callers listen to TextChanged on this control instead.
            e.Handled = true;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // These keys are not marked handled, so the TextBox still processes them after the
            // events fire.
            if (e.Key == Key.Return)
            {
                EnterKeyDown?.Invoke(this, new EventArgs());
            }
            else if (e.Key == Key.Escape)
            {
                EscapeKeyDown?.Invoke(this, new EventArgs());
            }
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            HasFocus = true;
            // The key state is read at the moment focus arrives; a held Tab or arrow key marks
            // keyboard navigation, which selects all text and shows the focus cue.
            if (Keyboard.IsKeyDown(Key.Tab)
                || Keyboard.IsKeyDown(Key.Left)
                || Keyboard.IsKeyDown(Key.Right)
                || Keyboard.IsKeyDown(Key.Up)
                || Keyboard.IsKeyDown(Key.Down))
            {
                core.SelectAll();
                IsFocusVisible = true;
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Collapsing the selection stops text selected on keyboard entry from staying selected
            // after focus leaves.
            core.SelectionLength = 0;
            HasFocus = IsFocusVisible = false;
        }

        /// <summary>
        /// Forwards to the inner box, so it needs the template to have been applied.
        /// </summary>
        public void SelectAll()
        {
            core.SelectAll();
        }
    }
}
