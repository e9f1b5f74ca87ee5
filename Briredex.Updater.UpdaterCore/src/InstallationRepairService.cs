/*
 * Repairs an installed app. It checks the files in the installation directory against the app
 * manifest and reports progress as it goes. Only when that check fails does it reinstall the
 * requested version through InstallationService. Clients always get one completion message, with
 * an error flag and text on failure or when an exception is thrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.ChecksumVerifier;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.UpdaterRegistry;

namespace Briredex.Updater.UpdaterCore
{
    public class InstallationRepairService
    {
        private readonly ILogger<UpdateAvailableService> _logger;
        private readonly FilePathHelper _filePathHelper;
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        private readonly IPCUpdaterService _ipcMessengerService;
        private readonly DownloadHelperService _downloadHelper;
        private readonly CleanupService _cleanupService;

        private readonly CancellationToken _repairCancellation;

        public InstallationRepairService(FilePathHelper filePathHelper,
            ITDUpdaterRegistry tdUpdaterRegistry,
            IPCUpdaterService ipcMessengerService,
            DownloadHelperService downloadHelper,
            CleanupService cleanupService,
            ILogger<UpdateAvailableService> logger, CancellationToken cancellationToken)
        {
            _logger = logger;
            _filePathHelper = filePathHelper;
            _tdUpdaterRegistry = tdUpdaterRegistry;
            _ipcMessengerService = ipcMessengerService;
            _downloadHelper = downloadHelper;
            _cleanupService = cleanupService;
            _repairCancellation = cancellationToken;
        }

        public async Task RepairInstallationVersion(
            RegisteredInstallation registeredInstallation,
            RequestAppRepair messageData)
        {
            // Created before the try so the finally can always dispose it. Disposing unregisters
            // the app-exit failure handler that its constructor registered.
            InstallationService installationSvc = new InstallationService(_filePathHelper, _tdUpdaterRegistry, _ipcMessengerService, _downloadHelper, _cleanupService, _logger, _repairCancellation);

            try
            {
                _ipcMessengerService.AppRepairStarted(registeredInstallation, messageData.UserIdentifier);

                AppManifestHelper manifestHelper = new AppManifestHelper(_logger);
                // Starts at -1, so the first callback, even at 0 percent, always sends a progress
                // message.
                int previousProgress = -1;
                bool verified = manifestHelper.VerifyFiles(registeredInstallation.InstallationLocation, (processedEntries, totalEntries, completed, error) =>
                {
                    // Integer percent of entries checked. For example, 37 of 200 gives 3700 / 200
                    // = 18. Repeated values are skipped, so at most one message is sent per whole
                    // percent.
                    var percent = processedEntries <= 0 ? 0 : (int)(processedEntries * 100 / totalEntries);

                    if (previousProgress != percent)
                    {
                        _ipcMessengerService.AppRepairProgress(registeredInstallation, AppRepairStage.Verifying, percent, error);
                        previousProgress = percent;
                    }
                }, _repairCancellation);

                var success = true;
                if (!verified)
                {
                    // Only location, channel, platform and version are copied from the repair
                    // request into the install request. The installation service waits for the app
                    // to close again before it downloads.
                    success = await installationSvc.RequestInstallSpecificVersion(registeredInstallation, new RequestInstallation()
                    {
                        InstallationLocation = messageData.InstallationLocation,
                        ChannelId = messageData.ChannelId,
                        PlatformId = messageData.PlatformId,
                        Version = messageData.Version
                    });
                }

                // A successful check or a successful reinstall both send false here. The catch
                // sends true together with the exception message.
                _ipcMessengerService.AppRepairCompleted(registeredInstallation, !success, "");
            }
            catch (Exception ex)
            {
                _ipcMessengerService.AppRepairCompleted(registeredInstallation, true, ex.Message);
            }
            finally
            {
                installationSvc.Dispose();
            }
        }
    }
}
