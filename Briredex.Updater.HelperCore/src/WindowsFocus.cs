using System;
using System.Runtime.InteropServices;

namespace Briredex.Updater.HelperCore
{
    /// <summary>
    /// Brings a window to the foreground on Windows; not reached on other platforms.
    /// </summary>
    public static class WindowsFocus
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
