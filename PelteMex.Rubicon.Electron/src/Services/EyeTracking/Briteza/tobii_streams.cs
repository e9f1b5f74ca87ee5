/*
 * Cdecl callback that receives a raw native data pointer, its size and the caller's user data.
 */
using System.Runtime.InteropServices;
namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_data_receiver_t([In] nint data, nint size, [In] nint user_data);
}
