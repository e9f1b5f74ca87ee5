/*
 * Fields-only message naming the installation location it refers to.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class RequestInstallLatestVersion : IMessage
    {
        public string InstallationLocation;
    }
}
