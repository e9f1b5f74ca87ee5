/*
 * Gets the Win32 handle of a WPF window; the handle is zero until the window's handle exists.
 */
using System.Windows;
using System.Windows.Interop;

namespace Tobii.InteractionLib.Wpf
{
    internal static class WpfExtensions
    {
        public static System.IntPtr GetHandle(this Window instance)
        {
            var interopHelper = new WindowInteropHelper(instance);
            return interopHelper.Handle;
        }
    }
}
