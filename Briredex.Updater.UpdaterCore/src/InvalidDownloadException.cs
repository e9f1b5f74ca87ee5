/*
 * Exception type for an invalid download, offering the standard constructors: none, a message, a
 * message with an inner exception, and serialization.
 */
using System;

namespace Briredex.Updater.UpdaterCore
{
    [Serializable]
    public class InvalidDownloadException : Exception
    {
        public InvalidDownloadException() { }
        public InvalidDownloadException(string message) : base(message) { }
        public InvalidDownloadException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Rebuilds the exception from serialized data, matching the Serializable attribute.
        /// </summary>
        protected InvalidDownloadException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
