/*
 * Declares the user32 SetFocus call used to move keyboard focus to a window given its handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

// ReSharper disable InconsistentNaming

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    [SuppressUnmanagedCodeSecurity()]
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// SetLastError lets callers read the Win32 error code after a failed call.
        /// </summary>
        [DllImport("user32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern IntPtr SetFocus(IntPtr hwnd);
    }
}
