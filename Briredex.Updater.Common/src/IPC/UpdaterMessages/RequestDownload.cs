/*
 * Request to download an update for one installation, plus DownloadProgress reports for that
 * location carrying a progress value, version, stage, success and completion flags, and an error
 * message.
 */
using System;

namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class RequestUpdateDownload : IMessage
    {
        public string InstallationLocation;
    }

    public class DownloadProgress : IMessage
    {
        public int Progress;
        public string Version;
        public bool Success;
        public bool Complete;
        public string ProcessStage;
        public string ErrorMessage;
        public string InstallationLocation;
    }
}
