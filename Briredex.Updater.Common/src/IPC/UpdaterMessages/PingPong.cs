/*
 * Two empty messages whose only content is their class name, which dispatch matches on.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class Ping : IMessage
    {
    }

    public class Pong : IMessage
    {
    }
}
