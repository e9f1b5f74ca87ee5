/*
 * Native rectangle of four ints in declaration order: left, top, right, bottom.
 */
using System.Runtime.InteropServices;
namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
