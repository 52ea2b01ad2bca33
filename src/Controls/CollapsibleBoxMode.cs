/*
 * Lists the three modes a collapsible box can take: opened, closed or uncollapsible.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public enum CollapsibleBoxMode
    {
        Opened,
        Closed,
        Uncollapsible
    }
}
