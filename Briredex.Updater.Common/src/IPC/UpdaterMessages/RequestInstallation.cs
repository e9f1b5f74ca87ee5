/*
 * Request to install a given channel, platform and version at a location, with two messages keyed
 * by the same location: InstallationStarted naming the version, and InstallationRequestFailed
 * carrying an error message.
 */
using System;

namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class RequestInstallation : IMessage
    {
        public string InstallationLocation;
        public string ChannelId;
        public string PlatformId;
        public string Version;
    }

    public class InstallationStarted : IMessage
    {
        public string InstallationLocation;
        public string Version;
    }

    public class InstallationRequestFailed : IMessage
    {
        public string InstallationLocation;
        public string ErrorMessage;
    }
}
