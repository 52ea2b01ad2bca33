/*
 * Names the seven colours a log box entry can take; WorkArea uses Black, Purple, Cyan and Green.
 */
using Selvinex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public enum LogBoxColor
    {
        Black,
        Red,
        Orange,
        Pink,
        Purple,
        Cyan,
        Green
    }
}
