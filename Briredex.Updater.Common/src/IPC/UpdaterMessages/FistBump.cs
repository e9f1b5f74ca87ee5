/*
 * First handshake message, sent by the server with the client id it assigned.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class FistBump : IMessage
    {
        public static string Message => "sup";

        public FistBump(string clientId)
        {
            ClientId = clientId;
        }
    }
}
