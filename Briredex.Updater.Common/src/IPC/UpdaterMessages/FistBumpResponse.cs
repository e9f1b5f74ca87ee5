/*
 * Client's handshake reply; the server accepts it only when it echoes the assigned id.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class FistBumpResponse : IMessage
    {
    }
}
