/*
 * Interop declarations for a native eye-tracking API. They include Cdecl callback delegates that
 * native code calls with device URLs, sync-port signals or device-list changes, enums for the
 * change kind and device readiness, and a fixed-size ANSI record describing one enumerated device.
 */
using System.Runtime.InteropServices;
namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
    /// <summary>
    /// Delegate instances handed to native code must stay referenced on the managed side for as
    /// long as native code may call them, or the garbage collector can free them.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_device_url_receiver_t([MarshalAs(UnmanagedType.LPStr)] string url, nint user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_digital_syncport_callback_t(uint signal, long timestamp_tracker_us, long timestamp_system_us, nint user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_device_list_change_callback_t([In, MarshalAs(UnmanagedType.LPStr)] string url, tobii_device_list_change_type_t type, tobii_device_readiness_t readiness, long timestamp_us);

    /// <summary>
    /// Members take implicit values from 0 in declaration order, so reordering them changes what
    /// each native integer means.
    /// </summary>
    public enum tobii_device_list_change_type_t
    {
        TOBII_DEVICE_LIST_CHANGE_TYPE_ADDED,
        TOBII_DEVICE_LIST_CHANGE_TYPE_REMOVED,
        TOBII_DEVICE_LIST_CHANGE_TYPE_CHANGED
    }

    public enum tobii_device_readiness_t
    {
        TOBII_DEVICE_READINESS_WAITING_FOR_FIRMWARE_UPGRADE,
        TOBII_DEVICE_READINESS_UPGRADING_FIRMWARE,
        TOBII_DEVICE_READINESS_WAITING_FOR_DISPLAY_AREA,
        TOBII_DEVICE_READINESS_WAITING_FOR_CALIBRATION,
        TOBII_DEVICE_READINESS_CALIBRATING,
        TOBII_DEVICE_READINESS_READY,
        TOBII_DEVICE_READINESS_PAUSED,
        TOBII_DEVICE_READINESS_MALFUNCTIONING
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_enumerated_device_receiver_t(
        ref tobii_enumerated_device_t enumerated_device,
        nint user_data);

    /// <summary>
    /// Each ByValTStr field is an inline ANSI buffer of SizeConst bytes; marshaling keeps one byte
    /// for the terminator, so the url field holds at most 255 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct tobii_enumerated_device_t
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string url;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string serial_number;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]  public string model;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string generation;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string firmware_version;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 120)] public string integration;
        /// <summary>
        /// Readiness follows the six buffers, so the field order must match the native layout
        /// exactly.
        /// </summary>
        public tobii_device_readiness_t readiness;
    }
}
