/*
 * Exception that IPCClientService.SendMessageAsync throws when the pipe handshake has not finished
 * within its wait, so the client cannot send yet.
 */
using System;
using System.Runtime.Serialization;

namespace Briredex.Updater.Common.Exceptions
{
    [Serializable]
    public class ClientNotConnectedException : Exception
    {
        public ClientNotConnectedException()
        {
        }

        public ClientNotConnectedException(string message)
            : base(message)
        {
        }

        public ClientNotConnectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from SerializationInfo, which the Serializable attribute needs
        /// for round-tripping.
        /// </summary>
        protected ClientNotConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
