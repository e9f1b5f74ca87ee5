/*
 * Sequential float vectors of three and two components, used for positions by the display-area and
 * calibration records.
 */
using System.Runtime.InteropServices;
namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TobiiVector3
    {
        public float x;
        public float y;
        public float z;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TobiiVector2
    {
        public float x;
        public float y;
    }
}
