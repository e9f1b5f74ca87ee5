/*
 * Exception subclass that adds no members of its own, so callers can catch this failure by type
 * apart from others.
 */
using System;
using System.Runtime.Serialization;

namespace Briredex.Updater.Common.Exceptions
{
    [Serializable]
    public class DataModelOwnershipException : Exception
    {
        public DataModelOwnershipException()
        {
        }

        public DataModelOwnershipException(string message)
            : base(message)
        {
        }

        public DataModelOwnershipException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, paired with the Serializable attribute above.
        /// </summary>
        protected DataModelOwnershipException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
