/*
 * Last handshake message from the server; receiving it marks the client connected.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class FistBumpComplete : IMessage
    {
        public FistBumpComplete()
        {

        }
    }
}
