/*
 * Messages for repairing an installation: the request naming channel, platform and version, then
 * started, failed and progress messages keyed by the same InstallationLocation.
 */
using System;

namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class RequestAppRepair : IMessage
    {
        public string InstallationLocation;
        public string ChannelId;
        public string PlatformId;
        public string Version;
    }

    public class AppRepairRequestStarted : IMessage
    {
        public string InstallationLocation;
    }

    public class AppRepairRequestFailed : IMessage
    {
        public string InstallationLocation;
        public string ErrorMessage;
    }

    /// <summary>
    /// Carries separate Complete and Error flags, plus an error message, alongside the stage text.
    /// </summary>
    public class AppRepairProgress : IMessage
    {
        public int Progress;
        public string InstallationLocation;
        public string ProcessStage;
        public bool Complete;
        public bool Error;
        public string ErrorMessage;
    }
}
