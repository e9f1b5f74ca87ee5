/*
 * Exception for a download whose content fails the hash check, with the standard exception
 * constructors including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace Briredex.Updater.Common
{
    [Serializable]
    public class InvalidDownloadException : Exception
    {
        public InvalidDownloadException()
        {
        }

        public InvalidDownloadException(string message)
            : base(message)
        {
        }

        public InvalidDownloadException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InvalidDownloadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
