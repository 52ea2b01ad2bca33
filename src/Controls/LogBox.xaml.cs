/*
 * Shows a scrolling log of timestamped, colored lines, capped at MAX_QUEUE_SIZE lines, with
 * keyboard and mouse selection and clipboard copy. Each appended line becomes a LogBoxItem. The
 * item is added to the bound ObservableCollection and also linked to its neighbours through
 * Previous and Next, with first and last marking the two ends. Selection is a list of LogBoxRange
 * spans that the handlers keep sorted by Index and apart from each other; focus is the keyboard
 * cursor row and anchor is the fixed end for Shift selection. The cached ScrollViewer is set only
 * by the size-changed handler. The code treats its offsets and viewport height as counts of rows,
 * so a row's position equals its Index minus first.Index.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System;
using System.Windows;
using System.Text;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Interop;
using Selvinex.Common;
using System.Runtime.CompilerServices;

namespace Melbevex.Controls
{
    public partial class LogBox : UserControl
    {
        /// <summary>
        /// Once the collection holds more than this many lines, Append drops the oldest line for
        /// each new one, so the count stays at this limit.
        /// </summary>
        const int MAX_QUEUE_SIZE = 10000;

        /// <summary>
        /// Bound as the ItemsSource in the constructor; every item here is also in the
        /// Previous/Next chain from first to last, in the same order.
        /// </summary>
        private readonly ObservableCollection<LogBoxItem> items = new ObservableCollection<LogBoxItem>();

        /// <summary>
        /// Disjoint ranges ordered by Begin.Index. Append relies on this by checking only the first
        /// range when the oldest line is dropped, and Ctrl+C copies in this order.
        /// </summary>
        private readonly List<LogBoxRange> selection = new List<LogBoxRange>();

        /// <summary>
        /// Head and tail of the linked chain; both are null while the log is empty, which the key
        /// handler tests through first.
        /// </summary>
        private LogBoxItem first = null;
        private LogBoxItem last = null;
        /// <summary>
        /// Row that carries the keyboard focus marker; set by keys and clicks, and taken from the
        /// top visible row by InsureFocus when null.
        /// </summary>
        private LogBoxItem focus = null;
        /// <summary>
        /// Fixed end of a Shift selection; reset to null whenever the selection is dropped, and
        /// defaulted to focus by InsureFocus.
        /// </summary>
        private LogBoxItem anchor = null;

        /// <summary>
        /// Stays null until OnScrollViewerSizeChanged runs; Append checks for null, while the key
        /// handler and InsureFocus use it directly.
        /// </summary>
        private ScrollViewer scroller = null;

        #region Constructor
        public LogBox()
        {
            InitializeComponent();
            itemsControl.ItemsSource = items;
        }
        #endregion

        #region Event handlers (keyboard)
        /// <summary>
        /// Handles navigation and shortcuts before the row controls see the key. Only the
        /// navigation branch marks the event handled, so the scroll viewer does not also scroll;
        /// Ctrl+A and Ctrl+C let the key go on.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Tab))
            {
                // Tab shows the focus marker, choosing a focus row if none exists yet.
                InsureFocus(true);
            }
            else if
            (
                (Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.PageDown) ||
                Keyboard.IsKeyDown(Key.PageUp) || Keyboard.IsKeyDown(Key.End) || Keyboard.IsKeyDown(Key.Home)) &&
                (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift) &&
                first != null
            )
            {
                // Makes sure focus and anchor exist and clears the marker on the old row before
                // focus moves; the marker is set again on the new row below.
                InsureFocus(false);

                if (Keyboard.IsKeyDown(Key.Down) && focus.Next != null)
                {
                    focus = focus.Next;
                }
                else if (Keyboard.IsKeyDown(Key.Up) && focus.Previous != null)
                {
                    focus = focus.Previous;
                }
                else if (Keyboard.IsKeyDown(Key.PageDown))
                {
                    // PageDown goes to the bottom visible row, or one page further if focus is
                    // already there, capped at the last row. Example: offset 10 and viewport 20
                    // with focus on row 29 give row min(49, Count - 1); with focus on row 15 they
                    // give row 29.
                    focus = items[(int)Math.Min(focus.Index == first.Index + scroller.VerticalOffset + scroller.ViewportHeight - 1 ?
                        scroller.VerticalOffset + scroller.ViewportHeight * 2 - 1 :
                        scroller.VerticalOffset + scroller.ViewportHeight - 1, items.Count - 1)];
                }
                else if (Keyboard.IsKeyDown(Key.PageUp))
                {
                    // PageUp mirrors PageDown: it goes to the top visible row, or a page above it
                    // when focus is already at the top, floored at row 0.
                    focus = items[(int)Math.Max(focus.Index == first.Index + scroller.VerticalOffset ?
                        scroller.VerticalOffset - scroller.ViewportHeight :
                        scroller.VerticalOffset, 0)];
                }
                else if (Keyboard.IsKeyDown(Key.End))
                {
                    focus = last;
                }
                else if (Keyboard.IsKeyDown(Key.Home))
                {
                    focus = first;
                }

                // Without modifiers only the focus row is selected. With Shift the range runs from
                // the lower-indexed of focus and anchor to the higher one, so Begin never comes
                // after End.
                SelectRange(Keyboard.Modifiers == ModifierKeys.None || focus.Index < anchor.Index ? focus : anchor,
                            Keyboard.Modifiers == ModifierKeys.None || focus.Index >= anchor.Index ? focus : anchor);

                focus.IsFocused = true;

                // Index values of the top and bottom visible rows; the view scrolls just far
                // enough to bring focus to the nearer edge. Example: offset 10, viewport 20 and
                // first.Index 100 give 110 and 129, so focus at 131 scrolls down by 2.
                ulong firstIndex = first.Index + (ulong)scroller.VerticalOffset;
                ulong lastIndex = first.Index + (ulong)(scroller.VerticalOffset + scroller.ViewportHeight - 1);

                if (focus.Index < firstIndex)
                {
                    scroller.ScrollToVerticalOffset(scroller.VerticalOffset - (firstIndex - focus.Index));
                }
                else if (focus.Index > lastIndex)
                {
                    scroller.ScrollToVerticalOffset(scroller.VerticalOffset + (focus.Index - lastIndex));
                }

                e.Handled = true;
            }
            else if
            (
                Keyboard.IsKeyDown(Key.A) && Keyboard.Modifiers == ModifierKeys.Control && first != null
            )
            {
                // Selects every row as one range from head to tail.
                SelectRange(first, last);
            }
            else if
            (
                Keyboard.IsKeyDown(Key.C) && Keyboard.Modifiers == ModifierKeys.Control && selection.Count > 0
            )
            {
                // Copies each selected range in list order, one message per line, following Next
                // links from Begin until End.
                StringBuilder sb = new StringBuilder();

                foreach (LogBoxRange range in selection)
                {
                    for (LogBoxItem item = range.Begin; item != null; item = item.Next)
                    {
                        sb.AppendLine(item.Message);

                        if (item == range.End)
                        {
                            break;
                        }
                    }
                }

                // Passing true asks the clipboard to keep the text after the application exits.
                Clipboard.SetDataObject(sb.ToString(), true);
            }

            // Any key handled here without Shift alone moves the anchor to the focus row, so the
            // next Shift move extends from where focus now is.
            if (Keyboard.Modifiers != ModifierKeys.Shift)
            {
                anchor = focus;
            }
        }

        /// <summary>
        /// A press that lands on the scroll viewer itself rather than on a row drops the whole
        /// selection and the anchor.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is ScrollViewer && selection.Count > 0)
            {
                selection.ForEach(i => i.SetSelected(false));
                selection.Clear();

                anchor = null;
            }
        }

        /// <summary>
        /// Shows the focus marker only when focus arrives through navigation keys, not through a
        /// mouse click.
        /// </summary>
        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Tab) || Keyboard.IsKeyDown(Key.Left) || Keyboard.IsKeyDown(Key.Right) ||
                Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Down))
            {
                InsureFocus(true);
            }
        }

        /// <summary>
        /// Hides the marker but keeps the focus row, so returning by keyboard resumes there; the
        /// anchor is dropped.
        /// </summary>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            InsureFocus(false);
            anchor = null;
        }
        #endregion

        #region Event handlers (visual)
        /// <summary>
        /// This is the only place scroller is assigned, so the keyboard handling and InsureFocus
        /// need this handler to have run first.
        /// </summary>
        private void OnScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            scroller = e.Source as ScrollViewer;

            if (e.HeightChanged)
            {
                // && binds tighter than ||. The view scrolls to the end when it shrank while at
                // the bottom, or when it goes from zero height to a visible one, so the newest
                // lines stay in view.
                if (e.NewSize.Height < e.PreviousSize.Height &&
                    scroller.VerticalOffset ==
                    scroller.ScrollableHeight ||
                    (e.PreviousSize.Height <= 0 && e.NewSize.Height > 0))
                {
                    scroller.ScrollToEnd();
                }
            }
        }

        /// <summary>
        /// Handles a left click on a row. A plain click selects just that row, Shift selects from
        /// the anchor to it, and Ctrl toggles it while keeping the range list sorted and merged.
        /// </summary>
        private void OnItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the marker on the current focus row and fills in anchor if it is unset, which
            // the Shift branch reads.
            InsureFocus(false);

            LogBoxItem item = (sender as FrameworkElement).DataContext as LogBoxItem;

            // A click whose element carries no LogBoxItem clears the selection.
            if (item == null)
            {
                selection.ForEach(i => i.SetSelected(false));
                selection.Clear();

                anchor = null;
            }
            else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                // Orders the two rows by Index so the range runs forward along the Next links.
                SelectRange(item.Index < anchor.Index ? item : anchor,
                            item.Index < anchor.Index ? anchor : item);
            }
            else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // The range edits below only move Begin and End; the row's own mark is flipped
                // after these branches, and the row becomes the new anchor.
                if (item.IsSelected)
                {
                    // Finds the range holding the clicked row, then removes it if it is only that
                    // row, trims it at either end, or splits it. Example: range 5..9 with row 7
                    // clicked becomes 5..6 and 8..9, with the lower part inserted before the old
                    // range.
                    int index = selection.FindIndex(i => Selvinex.Common.Utils.IsInRange(item.Index, i.Begin.Index, i.End.Index));

                    if (item == selection[index].Begin && item == selection[index].End)
                    {
                        selection.RemoveAt(index);
                    }
                    else if (item == selection[index].Begin)
                    {
                        selection[index].Begin = selection[index].Begin.Next;
                    }
                    else if (item == selection[index].End)
                    {
                        selection[index].End = selection[index].End.Previous;
                    }
                    else
                    {
                        LogBoxRange range = new LogBoxRange(selection[index].Begin, item.Previous);

                        selection[index].Begin = item.Next;
                        selection.Insert(index, range);
                    }
                }
                else
                {
                    // First range that starts after the row; -1 means the row lies past all
                    // ranges.
                    int index = selection.FindIndex(i => item.Index < i.Begin.Index);

                    if (index < 0)
                    {
                        // The row joins the last range when it directly follows it; otherwise it
                        // starts a new single-row range at the end.
                        if (selection.Count > 0 && selection.Last().End.Next == item)
                        {
                            selection.Last().End = item;
                        }
                        else
                        {
                            selection.Add(new LogBoxRange(item));
                        }
                    }
                    else if (selection[index].Begin.Previous == item && index > 0 && selection[index - 1].End.Next == item)
                    {
                        // The row closes the gap between two ranges, so they merge. Example: 3..4
                        // and 6..8 with row 5 clicked become 3..8.
                        selection[index - 1].End = selection[index].End;
                        selection.RemoveAt(index);
                    }
                    else if (selection[index].Begin.Previous == item)
                    {
                        // The row directly precedes the following range, which grows backward to
                        // include it.
                        selection[index].Begin = item;
                    }
                    else if (index > 0 && selection[index - 1].End.Next == item)
                    {
                        // The row directly follows the preceding range, which grows forward to
                        // include it.
                        selection[index - 1].End = item;
                    }
                    else
                    {
                        // The row touches no range, so it becomes its own range at its sorted
                        // position.
                        selection.Insert(index, new LogBoxRange(item));
                    }
                }

                (anchor = item).IsSelected = !item.IsSelected;
            }
            else
            {
                // Plain click: only this row is selected, and it becomes the anchor.
                SelectRange(anchor = item);
            }

            // The clicked row becomes the focus row, or null when the click had no row.
            focus = item;
        }

        /// <summary>
        /// A right click drops the selection and the anchor and leaves focus as it is.
        /// </summary>
        private void OnItemMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            selection.ForEach(i => i.SetSelected(false));
            selection.Clear();

            anchor = null;
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Unmarks every row of the current ranges, then replaces them with the single range
        /// begin..end and marks it. Callers pass begin with an Index not above end.
        /// </summary>
        private void SelectRange(LogBoxItem begin, LogBoxItem end)
        {
            selection.ForEach(i => i.SetSelected(false));
            selection.Clear();

            selection.Add(new LogBoxRange(begin, end));
            selection.First().SetSelected(true);
        }

        private void SelectRange(LogBoxItem item)
        {
            SelectRange(item, item);
        }

        /// <summary>
        /// Turns the focus marker on or off. With no focus row, the row at the top of the viewport
        /// becomes focus if it exists. Either way a missing anchor is set to focus, which may still
        /// be null when the list is empty.
        /// </summary>
        private void InsureFocus(bool enable)
        {
            if (focus != null)
            {
                focus.IsFocused = enable;
            }
            else if (items.Count > scroller.VerticalOffset)
            {
                (focus = items[(int)scroller.VerticalOffset]).IsFocused = enable;
            }

            if (anchor == null)
            {
                anchor = focus;
            }
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Prefixes the text with the time as hours:minutes:seconds.milliseconds and four spaces,
        /// links the item after last, and adds it to the collection.
        /// </summary>
        public void Append(string text, LogBoxColor color, DateTime time)
        {
            LogBoxItem item = new LogBoxItem(string.Format("{0:HH:mm:ss.fff}    {1}", time, text), color);

            // The first item starts the chain; each later one is linked both ways to the old tail.
            if (first == null)
            {
                first = item;
            }
            else
            {
                (last.Next = item).Previous = last;
            }

            items.Add(last = item);

            // Over the limit the oldest row is removed, and focus and anchor are cleared if they
            // point to it. Because ranges are sorted, only the first range can start there: it is
            // removed if it spans just that row, and otherwise it starts one row later. Then the
            // head moves forward and loses its back link.
            if (items.Count > MAX_QUEUE_SIZE)
            {
                items.Remove(first);

                if (focus == first)
                {
                    focus = null;
                }
                if (anchor == first)
                {
                    anchor = null;
                }

                if (selection.Count > 0 && selection[0].Begin == first)
                {
                    if (selection[0].End == first)
                    {
                        selection.RemoveAt(0);
                    }
                    else
                    {
                        selection[0].Begin = first.Next;
                    }
                }

                (first = first.Next).Previous = null;

                // Every row moved up by one, so the offset drops by one to keep the same lines on
                // screen. This is skipped at the top, where there is nothing to undo, and at the
                // bottom, where the view follows the newest line.
                if (scroller != null && scroller.VerticalOffset >= 1 && scroller.VerticalOffset < scroller.ScrollableHeight)
                {
                    scroller.ScrollToVerticalOffset(scroller.VerticalOffset - 1);
                }
            }
            else if (scroller != null && scroller.VerticalOffset == scroller.ScrollableHeight)
            {
                // Below the limit, a view already at the bottom follows the new line.
                scroller.ScrollToEnd();
            }
        }

        /// <summary>
        /// Writes the exception and then each inner exception in turn: the outermost in black,
        /// inner ones in red with one more '- ' per level, so A, B, C become 'A', '- B', '- - C'.
        /// Notices from any ErrorInfo in the chain are gathered and written in pink, without
        /// prefix, after all the messages.
        /// </summary>
        public void Append(Exception exception, DateTime time)
        {
            List<string> notices = new List<string>();

            string indent = string.Empty;

            do
            {
                Append(indent + exception.Message, indent.Length > 0 ? LogBoxColor.Red : LogBoxColor.Black, time);

                if (exception is ErrorInfo error)
                {
                    Array.ForEach(error.Notices, i => notices.Add(i));
                }

                indent += "- ";
            }
            while ((exception = exception.InnerException) != null);

            notices.ForEach(i => Append(i, LogBoxColor.Pink, time));
        }

        /// <summary>
        /// One orange line for the warning, then one pink '- ' line per notice.
        /// </summary>
        public void Append(WarningInfo warning, DateTime time)
        {
            Append(warning.Message, LogBoxColor.Orange, time);
            Array.ForEach(warning.Notices, i => Append("- " + i, LogBoxColor.Pink, time));
        }

        /// <summary>
        /// Empties the view and the selection and resets all row references; the static counter in
        /// LogBoxItem is not reset, so new rows keep counting upward.
        /// </summary>
        public void Clear()
        {
            items.Clear();
            selection.Clear();

            first = last = focus = anchor = null;
        }
        #endregion
    }
}
