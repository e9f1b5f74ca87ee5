/*
 * Declares the operations for looking up registered apps and tracking their update, download or
 * repair progress, with every per-app member keyed by an installation location string. Both list
 * getters return a bool paired with the sequence.
 */
using System.Collections.Generic;
using Briredex.Updater.Common.Models;
using Briredex.Updater.HelperCore.Models;

namespace Briredex.Updater.HelperCore.ServiceInterfaces
{
    public interface IRegisteredAppService
    {
        (bool hasChanges, IEnumerable<RegisteredApp> apps) GetRegisteredApps();

        RegisteredApp GetRegisteredApp(string installationLocation);

        UpdateApp GetAppUpdateStatus(string installationLocation);

        (bool hasChanges, IEnumerable<UpdateApp> apps) GetUpdatingApps();

        UpdateApp AddAppProgress(string installationLocation, string userIdentifier, string version, UpdateProgressStage stage, bool isDownload);

        /// <summary>
        /// The three UpdateAppProgress overloads share one parameter list and differ only in the
        /// stage enum type, so the stage value the caller passes picks the overload.
        /// </summary>
        void UpdateAppProgress(string installationLocation, DownloadStage stage, bool error, FailureReason reason, int stageProgress);

        void UpdateAppProgress(string installationLocation, UpdateProgressStage stage, bool error, FailureReason reason, int stageProgress);

        void UpdateAppProgress(string installationLocation, AppRepairStage stage, bool error, FailureReason reason, int stageProgress);

        void RemoveAppUpdate(string installationLocation);

        bool DisableAutoNavigation { get; set; }
    }
}
