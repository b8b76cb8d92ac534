/*
 * Logs an error and then shows it in a task dialog owned by the main window unless another owner
 * is given. One overload takes an exception, putting its message in the body and its stack trace
 * in the extra text; the other takes plain strings.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public static class MessageBoxHelper
    {
        /// <summary>
        /// With no title, the product name is formatted into the error-title resource. A null
        /// exception is not logged and still shows a dialog with no text.
        /// </summary>
        public static void ShowErrorMesssageBox(Logger logger, Exception ex, string title = null, IWin32Window handle = null)
        {
            if (title == null)
                title = String.Format(Resources.ValueError, ProductEnvironment.GetProductName());

            if (logger != null && ex != null)
                logger.ErrorException(ex.Message, ex);

            string additionalText = null;
            string contentText = null;
            if (ex != null)
            {
                additionalText = Resources.ExceptionStackLabel + Environment.NewLine + ex.StackTrace;
                contentText = ex.Message;
            }

            if (handle == null) handle = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);

            TaskDialog.MessageBox(handle, title, contentText, null, additionalText, null, null, TaskDialogButtons.Close, SysIcons.Error, SysIcons.Error);
        }

        /// <summary>
        /// Logs errorMsg as an error, then shows it as the main text with contentMsg as secondary
        /// text.
        /// </summary>
        public static void ShowErrorMesssageBox(Logger logger, string errorMsg, string contentMsg = null, string title = null, IWin32Window handle = null)
        {
            if (title == null)
                title = String.Format(Resources.ValueError, ProductEnvironment.GetProductName());

            if (logger != null)
                logger.Error(errorMsg);

            if (handle == null) handle = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);

            TaskDialog.MessageBox(handle, title, errorMsg, contentMsg, null, null, null, TaskDialogButtons.Close, SysIcons.Error, SysIcons.Error);
        }
    }
}
