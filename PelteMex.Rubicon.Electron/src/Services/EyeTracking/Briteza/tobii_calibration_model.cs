/*
 * Calibration result for one point: the target position and, for each eye, a status and a mapped
 * position. The status values are set explicitly to 0, 1 and 2 to match the native numbers.
 */
using System.Runtime.InteropServices;
namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct tobii_calibration_point_data_t
    {
        public TobiiVector2 point_xy;
        public tobii_calibration_point_status_t left_status;
        public TobiiVector2 left_mapping_xy;
        public tobii_calibration_point_status_t right_status;
        public TobiiVector2 right_mapping_xy;
    }

    public enum tobii_calibration_point_status_t
    {
        TOBII_CALIBRATION_POINT_STATUS_FAILED_OR_INVALID = 0,
        TOBII_CALIBRATION_POINT_STATUS_VALID_BUT_NOT_USED_IN_CALIBRATION = 1,
        TOBII_CALIBRATION_POINT_STATUS_VALID_AND_USED_IN_CALIBRATION = 2
    }
}
