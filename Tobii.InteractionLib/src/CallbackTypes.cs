/*
 * Declares the delegate signatures that native code calls back through, marked Cdecl so the
 * marshaled function pointers use the C calling convention. Each data callback receives a single
 * struct by value.
 */
using System.Runtime.InteropServices;

namespace Tobii.InteractionLib
{
    #region Callback declarations

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LoggerCallback(LoggingLevel level, string text);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GazePointDataCallback(GazePointData gazePointData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GazeOriginDataCallback(GazeOriginData gazeOriginData);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PresenceDataCallback(PresenceData presenceData);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void HeadPoseDataCallback(HeadPoseData gazePointData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GazeFocusCallback(GazeFocus gazeFocus);

    /// <summary>
    /// Carries no data, so a receiver must call GetDataStreamCapability to learn the new state of a
    /// stream.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DataStreamCapabilitiesChangedCallback();

    #endregion
}
