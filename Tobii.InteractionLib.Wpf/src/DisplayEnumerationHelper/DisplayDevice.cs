/*
 * Layout of the Win32 DISPLAY_DEVICE record, with its strings marshalled as fixed-size inline
 * character buffers in the platform's character set.
 */
using System.Runtime.InteropServices;

namespace DisplayEnumerationHelper
{
    /// <summary>
    /// Win32 DISPLAY_DEVICE, filled by EnumDisplayDevices; Init sets cb before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct DisplayDevice
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DisplayEnumerationConstants.CCHDEVICENAME)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public DisplayDeviceStateFlags StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;

        public void Init()
        {
            // The API reads cb as the record's size. Marshal.SizeOf counts the inline string
            // buffers, so Init must run before each call.
            cb = Marshal.SizeOf(typeof(DisplayDevice));
        }
    }
}
