using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Skips the runtime's security stack walk on each call into gdi32.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// Frees a GDI object such as a bitmap handle made by Bitmap.GetHbitmap. Returns false
        /// when the handle is not a valid GDI object.
        /// </summary>
        [DllImport("gdi32", SetLastError = true, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);
    }
}
