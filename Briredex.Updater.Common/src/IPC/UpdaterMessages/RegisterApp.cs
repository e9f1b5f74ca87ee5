/*
 * Payload describing an installed app: where it lives, its executable, service and icon addresses,
 * product, channel, platform and version, and a licensing flag.
 */
using System;

namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class RegisterApp: IMessage
    {
        public string InstallationLocation;
        public string ExecutablePath;

        public string BaseServiceUri;

        public string IconUri;
        public string ProductId;
        public string ProductName;
        public string ChannelId;
        public string PlatformId;
        public string Version;
        public bool IsLicensed;
    }
}
