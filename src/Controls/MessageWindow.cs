/*
 * Holds three enums for message windows: the picture shown, the button set offered and the result
 * returned, where Ok, Yes, No, Retry and Cancel cover every button the sets name, plus None.
 */
using Selvinex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public enum MessageWindowPicture
    {
        None,

        Information,

        Question,

        Success,

        Warning,

        Error
    }

    public enum MessageWindowButtons
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel,
        RetryCancel
    }

    public enum MessageWindowResult
    {
        None,
        Ok,
        Yes,
        No,
        Retry,
        Cancel
    }
}
