/*
 * Performs a rollback to a requested version by delegating to a new InstallationService for each
 * request and reporting start and finish over IPC. On success the registry records the rollback as
 * complete. On failure the IPC service's update permission check decides whether a compliance or
 * generic reason is reported. Exceptions are caught and reported with their message instead of
 * propagating. The injected dependencies are passed through unchanged to each InstallationService.
 */
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Briredex.Updater.Common;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.UpdaterRegistry;


namespace Briredex.Updater.UpdaterCore
{
    public class VersionRollbackService
    {
        /// <summary>
        /// Typed for UpdateAvailableService because it is handed as is to InstallationService.
        /// </summary>
        private readonly ILogger<UpdateAvailableService> _logger;
        private readonly FilePathHelper _filePathHelper;
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        private readonly IPCUpdaterService _ipcMessengerService;
        private readonly DownloadHelperService _downloadHelper;
        private readonly CleanupService _cleanupService;
        /// <summary>
        /// Not checked here. It is only passed to each InstallationService to cancel its work.
        /// </summary>
        private readonly CancellationToken _repairCancellation;


        public VersionRollbackService(FilePathHelper filePathHelper, ITDUpdaterRegistry tdUpdaterRegistry, IPCUpdaterService ipcMessengerService, DownloadHelperService downloadHelper, CleanupService cleanupService, ILogger<UpdateAvailableService> logger, CancellationToken cancellationToken)
        {
            _logger = logger;
            _filePathHelper = filePathHelper;
            _tdUpdaterRegistry = tdUpdaterRegistry;
            _ipcMessengerService = ipcMessengerService;
            _downloadHelper = downloadHelper;
            _cleanupService = cleanupService;
            _repairCancellation = cancellationToken;
        }

        public async Task RollbackVersion(RegisteredInstallation registeredInstallation, RequestAppRollback messageData)
        {
            // A fresh instance per rollback, disposed in the finally block whether the install
            // succeeds, fails or throws.
            InstallationService installationSvc = new InstallationService(_filePathHelper, _tdUpdaterRegistry, _ipcMessengerService, _downloadHelper, _cleanupService, _logger, _repairCancellation);
            try
            {
                _ipcMessengerService.RollbackRequestStarted(registeredInstallation, messageData.UserIdentifier);
                // A null user identifier becomes "ServiceIdentifier" only in this request. The IPC
                // calls still receive the original value.
                bool rollbackResult = await installationSvc.RequestInstallSpecificVersion(registeredInstallation, new RequestInstallation
                {
                    UserIdentifier = (messageData.UserIdentifier ?? "ServiceIdentifier"),
                    InstallationLocation = messageData.InstallationLocation,
                    ChannelId = messageData.ChannelId,
                    PlatformId = messageData.PlatformId,
                    Version = messageData.Version
                });

                // An empty string means no specific failure reason is reported.
                string failureError = string.Empty;

                if (rollbackResult)
                {
                    _tdUpdaterRegistry.RollbackComplete(registeredInstallation);
                }
                else
                {
                    (bool canSend, bool complianceIssue) = _ipcMessengerService.CanUpdateApplication(registeredInstallation, messageData.UserIdentifier, messageData.ClientId);
                    // If updating is still allowed, the failure is reported with an empty reason.
                    // For example, canSend false with complianceIssue true reports
                    // "ComplianceIssue".
                    if (canSend == false)
                    {
                        failureError = (complianceIssue ? InstallationRequestFailure.ComplianceIssue : InstallationRequestFailure.Other).ToString();
                    }
                }

                _ipcMessengerService.RollbackRequestFinished(registeredInstallation.InstallationLocation, rollbackResult, failureError);
            }
            catch (Exception ex)
            {
                // Catches everything, including failures from RollbackRequestStarted, and reports
                // it as a failed rollback without rethrowing.
                _ipcMessengerService.RollbackRequestFinished(registeredInstallation.InstallationLocation, false, ex.Message);
            }
            finally
            {
                installationSvc.Dispose();
            }
        }
    }
}
