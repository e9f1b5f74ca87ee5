/*
 * Messages about whether an update exists for an installation: an initial-state request, the
 * update-available request, and the two replies, both carrying the auto-check flag.
 */
using System;

namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class InitialStateRequest : IMessage
    {
        public string InstallationLocation;
    }

    /// <summary>
    /// Adds no fields, but its own class name makes it dispatch apart from RequestUpdateAvailable,
    /// since matching uses the exact simple name.
    /// </summary>
    public class ClientAutoRequestUpdateAvailable : RequestUpdateAvailable
    {
    }

    public class RequestUpdateAvailable : IMessage
    {
        public string InstallationLocation;
    }

    public class UpdateAvailable : IMessage
    {
        public string InstallationLocation;
        public bool AutoCheckEnabled;
        public string ProductId;
        public string ChannelId;
        public string PlatformId;
        public string Version;
    }

    public class NoUpdateAvailable : IMessage
    {
        public string InstallationLocation;
        public bool AutoCheckEnabled;        
    }
}
