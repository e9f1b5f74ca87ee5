/*
 * Structs that native callbacks deliver by value. LayoutKind.Sequential keeps the fields in
 * declaration order so they line up with the native structs. Each one starts with a timestamp_us
 * value, and its Validity fields say whether the values that follow them can be used.
 */
using System.Runtime.InteropServices;

namespace Tobii.InteractionLib
{
    [StructLayout(LayoutKind.Sequential)]
    public struct GazePointData
    {
        public long timestamp_us;
        public Validity validity;
        public float x;
        public float y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GazeOriginData
    {
        public long timestamp_us;
        /// <summary>
        /// Each eye has its own validity flag, so one eye's coordinates can be valid while the
        /// other's are not.
        /// </summary>
        public Validity leftValidity;
        public float left_x;
        public float left_y;
        public float left_z;
        public Validity rightValidity;
        public float right_x;
        public float right_y;
        public float right_z;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PresenceData
    {
        public long timestamp_us;
        public Presence presence;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HeadPoseData
    {
        public long timestamp_us;
        public Validity position_validity;
        public float position_x;
        public float position_y;
        public float position_z;
        /// <summary>
        /// Rotation validity is kept per axis, whereas position has a single flag for all three
        /// coordinates.
        /// </summary>
        public Validity rotation_validity_x;
        public Validity rotation_validity_y;
        public Validity rotation_validity_z;
        public float rotation_x;
        public float rotation_y;
        public float rotation_z;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GazeFocus
    {
        public long timestamp_us;
        public ulong interactorId;
        /// <summary>
        /// Marshaled as a single byte rather than the default four-byte BOOL, so the field occupies
        /// one byte of the native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public bool hasFocus;
    }
}
