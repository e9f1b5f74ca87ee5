/*
 * Native display-area record that stores three corners as float triples: top left, top right, then
 * bottom left.
 */
using System.Runtime.InteropServices;
namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct tobii_display_area_t
    {
        public TobiiVector3 top_left_mm_xyz;
        public TobiiVector3 top_right_mm_xyz;
        public TobiiVector3 bottom_left_mm_xyz;
    }
}
