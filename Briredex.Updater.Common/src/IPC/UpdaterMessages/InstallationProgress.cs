/*
 * Fields-only payload reporting an installation's progress, version, stage and outcome, keyed by
 * InstallationLocation like the other updater messages.
 */
using System;

namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
    public class InstallationProgress : IMessage
    {
        public int Progress;
        public string Version;
        public string InstallationLocation;
        public string ProcessStage;
        public bool Complete;
        public bool Error;
        public string ErrorMessage;
    }
}
