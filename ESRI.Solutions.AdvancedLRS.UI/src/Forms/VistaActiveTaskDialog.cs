using System;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    /// <summary>
    /// The task dialog while it is shown, as handed to a VistaTaskDialogCallback: its window.
    /// </summary>
    internal class VistaActiveTaskDialog : IWin32Window
    {
        private readonly IntPtr _handle;

        internal VistaActiveTaskDialog(IntPtr handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Window handle of the shown dialog.
        /// </summary>
        public IntPtr Handle
        {
            get { return _handle; }
        }
    }
}
