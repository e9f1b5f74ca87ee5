/*
 * Messages for rolling an installation back: the request naming channel, platform and version,
 * then failed, started, progress and finished messages keyed by the same InstallationLocation.
 */
using System;

namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class RequestAppRollback : IMessage
    {
        public string InstallationLocation;
        public string ChannelId;
        public string PlatformId;
        public string Version;

        /// <summary>
        /// The only field here beyond those of the repair request.
        /// </summary>
        public bool IsInstalledVersion;
    }

    public class RollbackRequestFailed : IMessage
    {
        public string InstallationLocation;
        public string ErrorMessage;
    }


    public class RollbackStarted : IMessage
    {
        public string InstallationLocation;
    }

    public class RollbackProgress : IMessage
    {
        public int Progress;
        public string InstallationLocation;
    }

    /// <summary>
    /// Ends a rollback with a Success flag and, when it is false, an error message.
    /// </summary>
    public class RollbackFinished : IMessage
    {
        public string InstallationLocation;
        public bool Success;
        public string ErrorMessage;
    }
}
