/*
 * Exception that carries an error string and an unsigned numeric code alongside its message.
 */
using System;

namespace Briteza.Tts.Nuance
{
    public class NuanceTtsException : Exception
    {
        public string Error { get; }
        public uint ErrorCode { get; }

        /// <summary>
        /// Only the message goes to the base Exception; the other two are set once here.
        /// </summary>
        public NuanceTtsException(string message, string error, uint errorCode) : base(message)
        {
            Error = error;
            ErrorCode = errorCode;
        }
    }
}
