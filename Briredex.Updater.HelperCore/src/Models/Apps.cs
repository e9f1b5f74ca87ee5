/*
 * Describes an app entry in the update view together with its progress. UpdateApp is built either
 * from a RegisteredApp or from a registry installation. The two OperationProgress subclasses
 * report their current stage enum as a string.
 */
using System;

namespace Briredex.Updater.HelperCore.Models
{
    public class UpdateApp : RegisteredApp
    {
        /// <summary>
        /// Copies only the listed fields, so Progress and UserIdentifier stay null until they are
        /// set.
        /// </summary>
        public UpdateApp(RegisteredApp installed)
        {
            InstallationLocation = installed.InstallationLocation;
            ExecutablePath = installed.ExecutablePath;
            Icon = installed.Icon;
            Title = installed.Title;
            Channel = installed.Channel;
            Platform = installed.Platform;
            RollbackVersion = installed.RollbackVersion;
        }

        /// <summary>
        /// The null-conditional reads leave Title, Channel, Platform or RollbackVersion null when
        /// the matching registry part is missing. Progress starts at the given stage with zero
        /// progress and no error.
        /// </summary>
        public UpdateApp(Common.UpdaterRegistry.RegisteredInstallation installed, Common.Models.UpdateProgressStage stage)
        {
            InstallationLocation = installed.InstallationLocation;
            ExecutablePath = installed.ExecutablePath;
            UpdateAvailable = false;
            Title = installed.Product?.ProductName;
            Channel = installed.ProductChannel?.Channel;
            Platform = installed.ProductChannel?.Platform;
            RollbackVersion = installed.RollbackVersion?.Version;
            Progress = new UpdateProgress()
            {
                Error = false,
                UpdateStage = stage,
                StageProgress = 0
            };
        }

        public string UserIdentifier { get; set; }
        public OperationProgress Progress { get; set; }
    }

    

    public class UpdateDownloadProgress : OperationProgress
    {
        public Common.Models.DownloadStage Stage { get; set; }

        public override string GetStageAsString()
        {
            return Stage.ToString();
        }
    }

    public class UpdateProgress : OperationProgress
    {
        public Common.Models.UpdateProgressStage UpdateStage { get; set; }

        public override string GetStageAsString()
        {
            return UpdateStage.ToString();
        }
    }
}
