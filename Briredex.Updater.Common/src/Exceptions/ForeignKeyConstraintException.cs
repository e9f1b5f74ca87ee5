/*
 * Exception subclass with the four standard constructors and no extra state, so a catch block can
 * tell it apart by type alone.
 */
using System;
using System.Runtime.Serialization;

namespace Briredex.Updater.Common.Exceptions
{
    [Serializable]
    public class ForeignKeyConstraintException : Exception
    {
        public ForeignKeyConstraintException()
        {
        }

        public ForeignKeyConstraintException(string message)
            : base(message)
        {
        }

        public ForeignKeyConstraintException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores the exception from SerializationInfo during deserialization.
        /// </summary>
        protected ForeignKeyConstraintException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
