using System;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Wraps an IntPtr handle as a Win32 IWin32Window interface
    /// </summary>
    public class Win32WindowWrapper : IWin32Window
    {
        /// <summary>
        /// The handle is only stored. This wrapper never validates, owns or releases it.
        /// </summary>
        private readonly IntPtr _hwnd;

        /// <summary>
        /// Create a .NET IWin32Window from the handle
        /// such as for displaying a dialog in a specified parent
        /// </summary>
        public Win32WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }
        /// <summary>
        /// this will be what is wrapped
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }
    }
}
