/*
 * Runs as a hosted background service that accepts four kinds of IPC request: install the latest
 * version, install a named version, roll back, and repair an installed app. Each handler looks up
 * the target in the updater registry and answers invalid or busy targets with a failure message.
 * Otherwise it claims the installation location in a shared map and starts the work on a
 * thread-pool task, using a per-operation service. The map holds at most one operation per
 * location, and the finally block of each task frees the entry. ExecuteAsync stores the host's
 * stopping token, and the tasks pass it to the services they create.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Briredex.Updater.Common;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.ChecksumVerifier;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.Platform;
using Briredex.Updater.Common.UpdaterRegistry;

namespace Briredex.Updater.UpdaterCore
{
    /// <summary>
    /// Handlers are registered in the constructor, so IPC requests can reach this object before
    /// ExecuteAsync has run.
    /// </summary>
    public class InstallationOperationManagerService : BackgroundService
    {
        private readonly ILogger<UpdateAvailableService> _logger;
        private readonly FilePathHelper _filePathHelper;
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        private readonly IPCUpdaterService _ipcMessengerService;
        private readonly DownloadHelperService _downloadHelper;
        private readonly CleanupService _cleanupService;
        private readonly SelfUpdaterService _selfUpdaterService;

        /// <summary>
        /// Set by ExecuteAsync and read by each handler's task when it builds its service. A task
        /// started before ExecuteAsync runs gets the default token, which can never be cancelled.
        /// </summary>
        private CancellationToken stoppingToken;

        /// <summary>
        /// Keyed by installation location, so at most one install, rollback or repair runs per
        /// location at a time. The value is a completion source that the task sets to true only
        /// when its operation returns normally. On an exception the source is left unset, and the
        /// entry is still removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> _processingOperations = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();

        public InstallationOperationManagerService(FilePathHelper filePathHelper,
            ITDUpdaterRegistry tdUpdaterRegistry,
            IPCUpdaterService ipcMessengerService,
            DownloadHelperService downloadHelper,
            SelfUpdaterService selfUpdaterService,
            CleanupService cleanupService,
            ILogger<UpdateAvailableService> logger)
        {
            _logger = logger;
            _filePathHelper = filePathHelper;
            _tdUpdaterRegistry = tdUpdaterRegistry;
            _ipcMessengerService = ipcMessengerService;
            _downloadHelper = downloadHelper;
            _cleanupService = cleanupService;
            _selfUpdaterService = selfUpdaterService;

            // Each message type maps to one private handler below. The handlers return quickly and
            // leave the long work to a background task.
            _ipcMessengerService.RegisterIpcMessageHandler<RequestInstallLatestVersion>(RequestInstallLatestVersion);
            _ipcMessengerService.RegisterIpcMessageHandler<RequestInstallation>(RequestInstallation);
            _ipcMessengerService.RegisterIpcMessageHandler<RequestAppRollback>(RequestAppRollback);
            _ipcMessengerService.RegisterIpcMessageHandler<RequestAppRepair>(RequestAppRepair);
        }

        /// <summary>
        /// The failure message for a missing installation uses NoUpdateAvailable, while the other
        /// handlers report InvalidInstallation for the same case.
        /// </summary>
        private void RequestInstallLatestVersion(RequestInstallLatestVersion messageData)
        {
            var registeredInstallation = _tdUpdaterRegistry.GetRegisteredInstallation(messageData.InstallationLocation);
            if (registeredInstallation == null)
            {
                _logger.LogWarning("Unable to Fetch Registered Installation Info.");
                _ipcMessengerService.InstallationRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.NoUpdateAvailable);
                return;
            }

            // Runs for every registered installation, before the updater-registration check and
            // before the busy check. A request for the updater's own registration therefore still
            // reaches the self-updater.
            _selfUpdaterService.InstallUpdate(true);

            //updater should update with app on all installation updates
            if (registeredInstallation.IsUpdaterRegistration == true)
            {
                return;
            }

            // This check and the TryAdd below are separate steps. Two requests arriving together
            // can both pass the check, and only the one whose TryAdd succeeds then runs.
            if (_processingOperations.TryGetValue(registeredInstallation.InstallationLocation, out var val))
            {
                _ipcMessengerService.InstallationRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.InProgress);
                return;
            }

            var tsc = new TaskCompletionSource<bool>();
            if (!_processingOperations.TryAdd(registeredInstallation.InstallationLocation, tsc))
            {
                _ipcMessengerService.InstallationRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.InProgress);
                return;
            }
            // The task is discarded rather than awaited, so the IPC handler returns at once.
            // Progress and the outcome reach clients only through the messages that the
            // installation service sends.
            _ = Task.Run(async () =>
             {
                try
                {
                    using var installationSvc = new InstallationService(_filePathHelper, _tdUpdaterRegistry, _ipcMessengerService, _downloadHelper, _cleanupService, _logger, stoppingToken);
                    await installationSvc.RequestInstallLatestVersion(registeredInstallation, messageData);
                    // Reached only if the installation call returns without throwing. Its boolean
                    // result is not checked here.
                    tsc.TrySetResult(true);
                }
                finally
                {
                    // Frees the location whether the operation returns or throws. Without this,
                    // every later request for the same location would be refused as in progress.
                    _processingOperations.TryRemove(registeredInstallation.InstallationLocation, out _);
                }
            });
        }

        /// <summary>
        /// The installation must exist and must not be the updater's own registration, because this
        /// path installs a specific version of an app.
        /// </summary>
        private void RequestInstallation(RequestInstallation messageData)
        {
            var registeredInstallation = _tdUpdaterRegistry.GetRegisteredInstallation(messageData.InstallationLocation);
            if (registeredInstallation == null || registeredInstallation.IsUpdaterRegistration == true)
            {
                _logger.LogWarning("Unable to Fetch Registered Installation Info.");
                _ipcMessengerService.InstallationRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.InvalidInstallation);
                return;
            }

            // Unlike the other handlers, this one has no in-progress check before it registers the
            // operation, so the TryAdd below is what refuses a busy location.
            var tsc = new TaskCompletionSource<bool>();
            if (!_processingOperations.TryAdd(registeredInstallation.InstallationLocation, tsc))
            {
                _ipcMessengerService.InstallationRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.InProgress);
                return;
            }

            _ = Task.Run(async () =>
             {
                try
                {
                    using var installationSvc = new InstallationService(_filePathHelper, _tdUpdaterRegistry, _ipcMessengerService, _downloadHelper, _cleanupService, _logger, stoppingToken);
                    await installationSvc.RequestInstallSpecificVersion(registeredInstallation, messageData);
                    tsc.TrySetResult(true);
                }
                finally
                {
                    _processingOperations.TryRemove(registeredInstallation.InstallationLocation, out _);
                }
            });
        }
        /// <summary>
        /// Rejects missing or updater registrations, busy locations, and installations with no
        /// rollback version recorded, each with its own RollbackRequestFailure value, before any
        /// work starts.
        /// </summary>
        private void RequestAppRollback(RequestAppRollback messageData)
        {
            var registeredInstallation = _tdUpdaterRegistry.GetRegisteredInstallation(messageData.InstallationLocation);
            if (registeredInstallation == null || registeredInstallation.IsUpdaterRegistration == true)
            {
                _logger.LogWarning("Unable to Fetch Registered Installation Info.");
                _ipcMessengerService.RollbackRequestFailed(registeredInstallation, messageData.UserIdentifier, RollbackRequestFailure.InvalidInstallation);
                return;
            }

            if (_processingOperations.TryGetValue(registeredInstallation.InstallationLocation, out var val))
            {
                _ipcMessengerService.RollbackRequestFailed(registeredInstallation, messageData.UserIdentifier, RollbackRequestFailure.InProgress);
                return;
            }

            if (!registeredInstallation.RollbackVersionId.HasValue)
            {
                _ipcMessengerService.RollbackRequestFailed(registeredInstallation, messageData.UserIdentifier, RollbackRequestFailure.RollbackUnavailable);
                return;
            }

            // When the client asks for the installed rollback version, the handler rewrites the
            // request's Version with the registry's RollbackVersion. The rollback service then
            // receives a concrete version string.
            if (messageData.IsInstalledVersion)
            {
                messageData.Version = registeredInstallation.RollbackVersion.Version;
            }

            var tsc = new TaskCompletionSource<bool>();
            // Re-checks inside TryAdd, because another request may have claimed the location after
            // the TryGetValue above.
            if (!_processingOperations.TryAdd(registeredInstallation.InstallationLocation, tsc))
            {
                _ipcMessengerService.RollbackRequestFailed(registeredInstallation, messageData.UserIdentifier, RollbackRequestFailure.InProgress);
                return;
            }

            _ = Task.Run(async () =>
             {
                try
                {
                    var versionRollbackService = new VersionRollbackService(_filePathHelper, _tdUpdaterRegistry, _ipcMessengerService, _downloadHelper, _cleanupService, _logger, stoppingToken);
                    await versionRollbackService.RollbackVersion(registeredInstallation, messageData);
                    tsc.TrySetResult(true);
                }
                finally
                {
                    _processingOperations.TryRemove(registeredInstallation.InstallationLocation, out _);
                }
            });
        }

        private void RequestAppRepair(RequestAppRepair messageData)
        {
            var registeredInstallation = _tdUpdaterRegistry.GetRegisteredInstallation(messageData.InstallationLocation);
            if (registeredInstallation == null || registeredInstallation.IsUpdaterRegistration == true)
            {
                _logger.LogWarning("Unable to Fetch Registered Installation Info.");
                _ipcMessengerService.AppRepairRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, AppRepairRequestFailure.InValidInstallation);
                return;
            }

            // The permission check comes before the busy check. A caller without permission is
            // answered NoPermission, or UpdateInProcess when the IPC service reports one, even if
            // this map already holds the location.
            var updatePermission = _ipcMessengerService.CanUpdateApplication(registeredInstallation, messageData.UserIdentifier, messageData.ClientId);
            if (!updatePermission.can)
            {
                var permissionFailure = updatePermission.inProcess ? AppRepairRequestFailure.UpdateInProcess : AppRepairRequestFailure.NoPermission;
                _ipcMessengerService.AppRepairRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, permissionFailure);
                return;
            }

            if (_processingOperations.TryGetValue(registeredInstallation.InstallationLocation, out var val))
            {
                _ipcMessengerService.AppRepairRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, AppRepairRequestFailure.InProgress);
                return;
            }

            var tsc = new TaskCompletionSource<bool>();
            if (!_processingOperations.TryAdd(registeredInstallation.InstallationLocation, tsc))
            {
                _ipcMessengerService.AppRepairRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, AppRepairRequestFailure.InProgress);
                return;
            }

            _ = Task.Run(async () =>
             {
                try
                {
                    // The repair service creates its own InstallationService and disposes it. A
                    // repair that finds damaged files therefore goes through the same exit-wait,
                    // download and install steps as a normal install.
                    var repairService = new InstallationRepairService(_filePathHelper, _tdUpdaterRegistry, _ipcMessengerService, _downloadHelper, _cleanupService, _logger, stoppingToken);
                    await repairService.RepairInstallationVersion(registeredInstallation, messageData);
                    tsc.TrySetResult(true);
                }
                finally
                {
                    _processingOperations.TryRemove(registeredInstallation.InstallationLocation, out _);
                }
            });
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Stores the token first, so tasks started from now on can be cancelled when the host
            // stops.
            this.stoppingToken = stoppingToken;
            // Keeps ExecuteAsync waiting on an awaiter built from the stopping token. The service
            // has no loop of its own, and all its work comes from the IPC handlers.
            await new CancellationTokenAwaiter(stoppingToken);
        }
    }
}
