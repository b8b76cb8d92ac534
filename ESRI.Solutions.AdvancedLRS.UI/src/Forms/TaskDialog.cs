using System;
using System.Text;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    /// <summary>
    /// Shows the add-in's message dialogs: the main instruction, the content, the expanded
    /// information and the footer stand one under the other in a message box with the chosen
    /// buttons and main icon. Empty parts are left out.
    /// </summary>
    public static class TaskDialog
    {
        public static DialogResult MessageBox(IWin32Window owner, string title, string mainInstruction, string content,
            string expandedInfo, string footer, string verificationText, TaskDialogButtons buttons, SysIcons mainIcon,
            SysIcons footerIcon)
        {
            var text = new StringBuilder();
            foreach (var part in new[] { mainInstruction, content, expandedInfo, footer, verificationText })
            {
                if (string.IsNullOrEmpty(part)) continue;
                if (text.Length > 0) text.Append(Environment.NewLine).Append(Environment.NewLine);
                text.Append(part);
            }

            // An owner that is no window (Handle 0) is dropped: the box is shown without one.
            if (owner != null && owner.Handle == IntPtr.Zero) owner = null;
            return System.Windows.Forms.MessageBox.Show(owner, text.ToString(), title ?? string.Empty,
                ToMessageBoxButtons(buttons), ToMessageBoxIcon(mainIcon));
        }

        private static MessageBoxButtons ToMessageBoxButtons(TaskDialogButtons buttons)
        {
            switch (buttons)
            {
                case TaskDialogButtons.YesNo: return MessageBoxButtons.YesNo;
                case TaskDialogButtons.YesNoCancel: return MessageBoxButtons.YesNoCancel;
                case TaskDialogButtons.OKCancel: return MessageBoxButtons.OKCancel;
                default: return MessageBoxButtons.OK;
            }
        }

        private static MessageBoxIcon ToMessageBoxIcon(SysIcons icon)
        {
            switch (icon)
            {
                case SysIcons.Question: return MessageBoxIcon.Question;
                case SysIcons.Warning: return MessageBoxIcon.Warning;
                case SysIcons.Error: return MessageBoxIcon.Error;
                default: return MessageBoxIcon.Information;
            }
        }
    }
}
