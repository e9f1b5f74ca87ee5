/*
 * Maps the running operating system to a DeviceType on first read and keeps it in the nullable
 * _deviceType field.
 */
using System.Runtime.InteropServices;
using PelteMex.AtlasCore.NetStandard.Platform;

namespace PelteMex.Rubicon.Electron.Platform
{
    public partial class BRITEZAPlatformIntegrationService
    {
        /// <summary>
        /// Worked out once from the operating system; Windows counts as a generic Windows device.
        /// </summary>
        public DeviceType CurrentDeviceType
        {
            get
            {
                // Null means not yet computed. No lock is taken, so concurrent first reads may
                // each compute the value, and they reach the same result.
                if (_deviceType == null)
                {
                    // Checked in the order Windows, macOS, Linux. Any other platform, such as
                    // FreeBSD, gives Unknown.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        _deviceType = DeviceType.GenericWindows;
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                        _deviceType = DeviceType.OSX;
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        _deviceType = DeviceType.Linux;
                    else
                        _deviceType = DeviceType.Unknown;
                }
                return _deviceType.Value;
            }
        }
    }
}
