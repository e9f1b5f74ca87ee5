/*
 * Exit request with no payload, and a failure message naming the installation location.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class RequestAppExit : IMessage
    {
    }

    public class AppExitFailure : IMessage
    {
        public string InstallationLocation;
    }
}
