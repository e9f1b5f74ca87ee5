/*
 * Builds a list of active monitors, each with an ID string and its rectangle on the virtual
 * desktop, by calling user32 display APIs in two passes. The first pass walks display adapters
 * and, for each, records its first active non-mirroring child device, whose interface-name
 * DeviceID yields the monitor ID. The second pass enumerates monitors and copies each one's
 * GetMonitorInfo rectangle into the entry whose adapter name matches, so it must run after the
 * list is filled; entries with no match keep zero coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DisplayEnumerationHelper
{
    /// <summary>
    /// Result entry holding the adapter device name, the derived monitor ID, and position and size
    /// in virtual-desktop pixels copied from the monitor rectangle.
    /// </summary>
    public class MonitorDisplayArea
    {
        public float xVirtual;
        public float yVirtual;
        public float wVirtual;
        public float hVirtual;

        public string displayDeviceName;
        public string monitorId;
    }

    public static class DisplayEnumerationHelper
    {
        /// <summary>
        /// Enumerate display devices/areas by monitor ID
        /// Monitor ID is prone to false fail on some hardware/firmwares. This is becouse monitor ID is extracted from display device hw-id string.
        /// </summary>
        public static IList<MonitorDisplayArea> EnumerateDisplayAreas()
        {
            List<MonitorDisplayArea> monitors = new List<MonitorDisplayArea>();

            uint displayAdapterIndex = 0;
            DisplayDevice displayAdapter = new DisplayDevice();
            displayAdapter.Init();

            // Adapters are enumerated by index from zero until EnumDisplayDevices fails; a null
            // device name asks for adapters rather than their monitors.
            while (DisplayEnumerationAreaExterns.EnumDisplayDevices(null, displayAdapterIndex, ref displayAdapter,
                0))
            {
                displayAdapterIndex++;

                uint displayDeviceIndex = 0;

                DisplayDevice displayDevice = new DisplayDevice();
                displayDevice.Init();

                while (DisplayEnumerationAreaExterns.EnumDisplayDevices(displayAdapter.DeviceName, displayDeviceIndex, ref displayDevice, 0))
                {
                    // The index is bumped before the body runs, so later code refers to the
                    // current device as displayDeviceIndex - 1.
                    displayDeviceIndex++;

                    if ((displayDevice.StateFlags & DisplayDeviceStateFlags.Active) != 0 &&
                        (displayDevice.StateFlags & DisplayDeviceStateFlags.MirroringDriver) == 0)
                    {
                        // Found attached source device
                        DisplayDevice displayDeviceMonitor = new DisplayDevice();
                        displayDeviceMonitor.Init();
                        // The same device is queried again with GetDeviceInterfaceName so that
                        // DeviceID holds the interface path; any failure abandons the whole
                        // enumeration and returns an empty list, even if other monitors were
                        // already found.
                        if (!DisplayEnumerationAreaExterns.EnumDisplayDevices(displayAdapter.DeviceName, displayDeviceIndex - 1, ref displayDeviceMonitor, EnumDisplayDevicesFlags.GetDeviceInterfaceName))
                            return new List<MonitorDisplayArea>();

                        var monitor = new MonitorDisplayArea();
                        monitor.displayDeviceName = displayAdapter.DeviceName;

                        int displayIdx = displayDeviceMonitor.DeviceID.IndexOf("DISPLAY");
                        int displayIDxEnd = displayDeviceMonitor.DeviceID.IndexOf('{');
                        if (displayIdx == -1 || displayIDxEnd == -1)
                            return new List<MonitorDisplayArea>(); //Monitor data not found

                        // The ID runs from "DISPLAY" up to, but not including, the character just
                        // before '{', with '#' turned into '\' and letters upper-cased; for
                        // "x#DISPLAY#AB#C#{g}" the slice starts at index 2 and is 12 characters
                        // long, giving "DISPLAY\AB\C".
                        monitor.monitorId =
                            displayDeviceMonitor.DeviceID.Substring(displayIdx, displayIDxEnd - displayIdx - 1)
                                .Replace('#', '\\')
                                .ToUpperInvariant();
                        monitors.Add(monitor);

                        // Only the first active non-mirroring device of each adapter is kept.
                        break;
                    }
                }
            }

            //Get display virtual rect
            DisplayEnumerationAreaExterns.EnumDisplayMonitors(IntPtr.Zero,
                IntPtr.Zero, delegate (IntPtr hMonitor, IntPtr hdcMonitor, ref Rect lprcMonitor, IntPtr dwData)
                {
                    MonitorInfoEx mi = new MonitorInfoEx();
                    mi.Init();

                    if (DisplayEnumerationAreaExterns.GetMonitorInfo(hMonitor, ref mi))
                    {
                        // The adapter name stored earlier is matched against the monitor's
                        // szDevice; SingleOrDefault throws if two entries share that name.
                        var monitorDisplay =
                            monitors.SingleOrDefault(mda => mda.displayDeviceName.Equals(mi.szDevice));
                        if (monitorDisplay != null)
                        {
                            monitorDisplay.xVirtual = mi.rcMonitor.Left;
                            monitorDisplay.yVirtual = mi.rcMonitor.Top;
                            // Width and height are edge differences, so a monitor spanning Left
                            // -1920 to Right 0 gets xVirtual -1920 and wVirtual 1920.
                            monitorDisplay.wVirtual = mi.rcMonitor.Right - mi.rcMonitor.Left;
                            monitorDisplay.hVirtual = mi.rcMonitor.Bottom - mi.rcMonitor.Top;
                        }
                    }

                    // Returning true lets EnumDisplayMonitors continue to the next monitor.
                    return true;
                }, IntPtr.Zero
            );

            return monitors;
        }
    }

    /// <summary>
    /// Bits of the StateFlags value filled in by EnumDisplayDevices; only Active and
    /// MirroringDriver are tested here.
    /// </summary>
    [Flags]
    enum DisplayDeviceStateFlags : int
    {
        /// <summary>The device is part of the desktop.</summary>
        Active = 0x1,
        /// <summary>The primary desktop is on the device.</summary>
        PrimaryDevice = 0x4,
        /// <summary>Represents a pseudo device used to mirror application drawing for remoting or other purposes.</summary>
        MirroringDriver = 0x8,
        /// <summary>The device is VGA compatible.</summary>
        VGACompatible = 0x10,
        /// <summary>The device is removable; it cannot be the primary display.</summary>
        Removable = 0x20,
        /// <summary>The device has more display modes than its output devices support.</summary>
        ModesPruned = 0x8000000,
    }

    /// <summary>
    /// P/Invoke declarations into user32; CharSet.Auto selects the wide-character entry points on
    /// modern Windows.
    /// </summary>
    static class DisplayEnumerationAreaExterns
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfoEx lpmi);

        public delegate bool EnumDisplayMonitorsSizesDelegate(IntPtr hMonitor, IntPtr hdcMonitor, ref Rect lprcMonitor, IntPtr dwData);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip,
           EnumDisplayMonitorsSizesDelegate lpfnEnum, IntPtr dwData);


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DisplayDevice lpDisplayDevice, EnumDisplayDevicesFlags dwFlags);
    }

    static class DisplayEnumerationConstants
    {
        /// <summary>
        /// Length of a Win32 device-name buffer, in characters.
        /// </summary>
        public const int CCHDEVICENAME = 32;
    }

    [Flags]
    enum EnumDisplayDevicesFlags : int
    {
        /// <summary>
        /// Makes EnumDisplayDevices put the device interface name, which contains a brace-delimited
        /// class GUID, into DeviceID instead of the hardware ID.
        /// </summary>
        GetDeviceInterfaceName = 0x00000001
    }

    /// <summary>
    /// Mirrors the Win32 RECT layout; the field order must stay Left, Top, Right, Bottom for
    /// marshalling.
    /// </summary>
    struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
