/*
 * Names the four colours an indicator row can be shown in.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public enum IndicatorRowColor
    {
        Cyan,
        Red,
        Orange,
        Gold
    }
}
