/*
 * Declares task dialog types: a flag set of common buttons, the notification codes, a callback
 * signature that receives the shown dialog, the notification arguments and caller data, and the
 * progress bar states.
 */
using System;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    /// <summary>
    /// Each button is a separate bit, so buttons combine with bitwise or; for example, Ok | Cancel
    /// is 9.
    /// </summary>
    [Flags

    ]
    internal enum VistaTaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    internal enum VistaTaskDialogNotification
    {
        Created = 0,
        ButtonClicked = 2,
        HyperlinkClicked = 3,
        Timer = 4,
        Destroyed = 5,
        RadioButtonClicked = 6,
        DialogConstructed = 7,
        VerificationClicked = 8,
        Help = 9,
        ExpandoButtonClicked = 10
    }

    internal delegate bool VistaTaskDialogCallback(VistaActiveTaskDialog taskDialog,
                                                   VistaTaskDialogNotificationArgs args,
                                                   object callbackData);

    /// <summary>
    /// The states start at 1, so the default value 0 names no state.
    /// </summary>
    internal enum VistaProgressBarState
    {
        Normal = 0x00000001,
        Error = 0x00000002,
        Paused = 0x00000003
    }
}
