/*
 * Interop types for querying a device: a capability enum and a record of device information
 * strings.
 */
using System.Runtime.InteropServices;
namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
    /// <summary>
    /// Values are implicit, from 0 up to 18 in declaration order, so inserting a member in the
    /// middle shifts every member after it.
    /// </summary>
    public enum tobii_capability_t
    {
        TOBII_CAPABILITY_DISPLAY_AREA_WRITABLE,
        TOBII_CAPABILITY_CALIBRATION_2D,
        TOBII_CAPABILITY_CALIBRATION_3D,
        TOBII_CAPABILITY_PERSISTENT_STORAGE,
        TOBII_CAPABILITY_CALIBRATION_PER_EYE,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_3D_GAZE_COMBINED,
        TOBII_CAPABILITY_FACE_TYPE,
        TOBII_CAPABILITY_COMPOUND_STREAM_USER_POSITION_GUIDE_XY,
        TOBII_CAPABILITY_COMPOUND_STREAM_USER_POSITION_GUIDE_Z,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_LIMITED_IMAGE,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_PUPIL_DIAMETER,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_PUPIL_POSITION,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_EYE_OPENNESS,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_3D_GAZE_PER_EYE,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_USER_POSITION_GUIDE_XY,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_TRACKING_IMPROVEMENTS,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_CONVERGENCE_DISTANCE,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_IMPROVE_USER_POSITION_HMD,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_INCREASE_EYE_RELIEF
    }

    /// <summary>
    /// Ten inline ANSI buffers in a fixed order: six of 256 bytes and four of 128, so 1536 plus 512
    /// gives 2048 bytes in total. Longer native strings cannot fit, and each field keeps at most
    /// one character fewer than its size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct tobii_device_info_t
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string serial_number;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string model;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string generation;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string firmware_version;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string integration_id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string hw_calibration_version;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string hw_calibration_date;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string lot_id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string integration_type;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string runtime_build_version;
    }
}
