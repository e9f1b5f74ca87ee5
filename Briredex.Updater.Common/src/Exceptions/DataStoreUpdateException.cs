/*
 * Marker exception type that adds nothing to Exception; catching it by type is its whole purpose.
 */
using System;
using System.Runtime.Serialization;

namespace Briredex.Updater.Common.Exceptions
{
    [Serializable]
    public class DataStoreUpdateException : Exception
    {
        public DataStoreUpdateException()
        {
        }

        public DataStoreUpdateException(string message)
            : base(message)
        {
        }

        public DataStoreUpdateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Protected constructor used when the exception is deserialized, as Serializable requires.
        /// </summary>
        protected DataStoreUpdateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
