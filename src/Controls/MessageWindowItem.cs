/*
 * Wraps each message text with a solid brush made from its color, so it can be shown as a dialog
 * row; plain strings get black. Both Create overloads are lazy iterators, so items are built only
 * when the sequence is enumerated, and built anew on each enumeration.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Melbevex.Controls
{
    internal class MessageWindowItem
    {
        public string Text { get; private set; }
        public Brush Brush { get; private set; }

        private MessageWindowItem((string text, Color color) message)
        {
            this.Text = message.text;
            this.Brush = new SolidColorBrush(message.color);
        }

        public static IEnumerable<MessageWindowItem> Create(IEnumerable<(string text, Color color)> messages)
        {
            foreach (var message in messages)
            {
                yield return new MessageWindowItem(message);
            }
        }

        public static IEnumerable<MessageWindowItem> Create(IEnumerable<string> messages)
        {
            foreach (var message in messages)
            {
                yield return new MessageWindowItem((message, Colors.Black));
            }
        }
    }
}
