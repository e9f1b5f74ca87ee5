using System.Runtime.InteropServices;

namespace DisplayEnumerationHelper
{
    /// <summary>
    /// Win32 MONITORINFOEX, filled by GetMonitorInfo; Init sets cbSize before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct MonitorInfoEx
    {
        public int cbSize;
        public Rect rcMonitor;
        public Rect rcWork;
        public uint dwFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DisplayEnumerationConstants.CCHDEVICENAME)]
        public string szDevice;

        public void Init()
        {
            cbSize = Marshal.SizeOf(typeof(MonitorInfoEx));
        }
    }
}
