using System;
using System.Runtime.InteropServices;

namespace Tobii.InteractionLib
{
    /// <summary>
    /// Field order and types must match the native struct exactly, because a change shifts every
    /// later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Logger
    {
        // Declarations from the header are sequential if no offsets are specified
        public LoggerCallback callback;
        public LoggingLevel level;
        public IntPtr context;
    }
}    
