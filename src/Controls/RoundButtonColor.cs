/*
 * Names the two colours a round button can have: cyan or red.
 */
using Selvinex.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Melbevex.Controls
{
    public enum RoundButtonColor
    {
        Cyan,
        Red
    }
}
