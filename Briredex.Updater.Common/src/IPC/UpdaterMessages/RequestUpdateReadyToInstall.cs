/*
 * Query about an update ready to install at a location, plus two replies carrying the auto-check
 * flag; the positive one also names the product, channel, platform and version.
 */
using System;

namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class RequestUpdateReadyToInstall : IMessage
    {
        public string InstallationLocation;
    }

    public class NoUpdateReadyToInstall : IMessage
    {
        public string InstallationLocation;
        public bool AutoCheckEnabled;
    }

    public class UpdateReadyToInstall : IMessage
    {
        public string InstallationLocation;
        public bool AutoCheckEnabled;
        public string ProductId;
        public string ChannelId;
        public string PlatformId;
        public string Version;
    }
}
