/*
 * Installs one version of an app into its installation directory and reports each stage to clients
 * over IPC. The two public entry points resolve the version and wait for the app's clients to
 * close. They then download the package and hand off to InstallVersion, which snapshots the
 * directory for rollback, extracts the archive, verifies files against the manifest, and records
 * the result. On any exception it restores the snapshot. While the service is alive it listens for
 * AppExitFailure messages, which cancel the current wait for clients to close. Dispose removes
 * that listener.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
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
    public class InstallationService : IDisposable
    {
        private readonly ILogger _logger;
        private readonly FilePathHelper _filePathHelper;
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        private readonly IPCUpdaterService _ipcMessengerService;
        private readonly DownloadHelperService _downloadHelper;
        private readonly CleanupService _cleanupService;

        private readonly CancellationToken _installationCancellation;

        /// <summary>
        /// Set by WaitForAppExitAsync and compared by AppExitRequestFailure, so only an exit
        /// failure for the installation being waited on cancels the wait.
        /// </summary>
        public RegisteredInstallation UpdatingInstallation;

        private const int ROLLBACK_TIMEOUT = 15000;

        private const int APPEXIT_WAIT = 300000;

        /// <summary>
        /// A new source is created on every call to WaitForAppExitAsync. Cancelling it ends only
        /// the wait that is in progress at that time.
        /// </summary>
        private CancellationTokenSource AppExitCancellation;

        /// <summary>
        /// Shared by every progress callback in InstallVersion. It is reset to -1 before each
        /// stage, so each stage always sends its first percentage.
        /// </summary>
        private int _previousProgress = 0;

        public InstallationService(FilePathHelper filePathHelper,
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
            _installationCancellation = cancellationToken;
            _cleanupService = cleanupService;

            // Must be paired with Dispose. Otherwise the handler stays registered with the IPC
            // service after the operation ends.
            _ipcMessengerService.RegisterAppIpcMessageHandler<AppExitFailure>(AppExitRequestFailure);
        }

        public async Task<bool> RequestInstallSpecificVersion(RegisteredInstallation registeredInstallation, RequestInstallation messageData)
        {

            if (registeredInstallation == null)
            {
                _logger.LogWarning("Unable to Fetch Registered Installation Info.");
                _ipcMessengerService.InstallationRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.InvalidInstallation);
                return false;
            }

            // The exit wait runs here and again inside InstallVersion, so clients are asked to
            // close and checked once before the download and once after it.
            if (!await WaitForAppExitAsync(registeredInstallation, messageData))
            {
                return false;
            }

            _ipcMessengerService.InstallationStarted(registeredInstallation, messageData.UserIdentifier, messageData.Version);
            UpdaterProductVersionResponse response = await _downloadHelper.GetDownloadUpdateInfo(registeredInstallation, messageData.Version);
            await _downloadHelper.DownloadUpdate(registeredInstallation, response, true, false, _installationCancellation);

            // Looks up the version in the registry after the download. InstallVersion then fails
            // with NoUpdateAvailable if the entry is missing or its DownloadLocation file does not
            // exist.
            var version = _tdUpdaterRegistry.GetProductVersion(registeredInstallation.ProductChannel.Id, messageData.Version);

            return await InstallVersion(registeredInstallation, version, messageData);
        }

        public async Task<bool> RequestInstallLatestVersion(RegisteredInstallation registeredInstallation, RequestInstallLatestVersion messageData)
        {
            if (registeredInstallation == null)
            {
                _logger.LogWarning("Unable to Fetch Registered Installation Info.");
                _ipcMessengerService.InstallationRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.InvalidInstallation);
                return false;
            }

            UpdaterProductVersionResponse updateResponseObject = await _downloadHelper.GetLatestDownloadUpdateInfo(registeredInstallation);
            var latestVersion = _tdUpdaterRegistry.GetLatestAvailableUpdate(registeredInstallation);
            // The registry's latest available update takes precedence. The server response is used
            // only when the registry has no entry. If neither gives a non-blank version, the
            // request fails before anything is downloaded.
            var versionString = latestVersion != null ? latestVersion.Version : updateResponseObject?.Version;

            if (string.IsNullOrWhiteSpace(versionString))
            {
                _logger.LogWarning("Unable to install latest update, cannot determine latest update version");
                _ipcMessengerService.InstallationRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.NoPermission);
                return false;
            }

            if (!await WaitForAppExitAsync(registeredInstallation, messageData))
            {
                return false;
            }

            _ipcMessengerService.InstallationStarted(registeredInstallation, messageData.UserIdentifier, versionString);
            await _downloadHelper.DownloadUpdate(registeredInstallation, updateResponseObject, true, false, _installationCancellation);

            // Read again after the download, so InstallVersion gets the registry entry as it
            // stands now rather than the one read before downloading.
            latestVersion = _tdUpdaterRegistry.GetLatestAvailableUpdate(registeredInstallation);

            return await InstallVersion(registeredInstallation, latestVersion, messageData);
        }

        private async Task<bool> InstallVersion(RegisteredInstallation registeredInstallation, ProductVersion version, IMessage messageData)
        {
            if (version == null || !File.Exists(version.DownloadLocation))
            {
                _logger.LogWarning("No Downloaded Update Available To Install");
                _ipcMessengerService.InstallationRequestFailed(registeredInstallation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.NoUpdateAvailable);
                return false;
            }

            if (!await WaitForAppExitAsync(registeredInstallation, messageData))
            {
                return false;
            }

            //give the exiting applications a little extra time to release file locks before modifying the installation directory
            await Task.Delay(5000);

            // Each install uses a fresh folder under the temp path, named with a new GUID, so
            // concurrent installs at other locations keep separate snapshots.
            var rollbackSvc = new UpdateRollbackService(registeredInstallation.InstallationLocation, Path.Combine(_filePathHelper.TempPath, $"rollbacks/{Guid.NewGuid()}"), ROLLBACK_TIMEOUT, _logger);

            try
            {
                _previousProgress = -1;
                // The snapshot is taken before extraction. The catch below can then restore the
                // directory if extraction, verification or any later step throws.
                rollbackSvc.CreateRollbackForInstallation((processedEntries, totalEntries, completed, error) =>
                {
                    // For example, 150 of 600 entries gives 15000 / 600 = 25. Any count of zero or
                    // less reports 0.
                    var percent = processedEntries <= 0 ? 0 : (int)(processedEntries * 100 / totalEntries);

                    if (percent != _previousProgress)
                    {
                        _ipcMessengerService.InstallationProgress(registeredInstallation, version.Version, UpdateProgressStage.CleanupRollback, percent, error);
                        _previousProgress = percent;
                    }
                }, _installationCancellation);

                _previousProgress = -1;
                ZipUtils.ExtractZipFile(version.DownloadLocation, registeredInstallation.InstallationLocation, out var unzipped, _logger, (processedEntries, totalEntries, completed, error) =>
                {
                    var percent = processedEntries <= 0 ? 0 : (int)(processedEntries * 100 / totalEntries);

                    if (percent != _previousProgress)
                    {
                        _ipcMessengerService.InstallationProgress(registeredInstallation, version.Version, UpdateProgressStage.Installing, percent, error);
                        _previousProgress = percent;
                    }
                }, _installationCancellation);

                // A false unzip result is turned into an exception, so it takes the same rollback
                // path as a thrown error.
                if (!unzipped)
                {
                    throw new Exception("Update Installation failure");
                }

                AppManifestHelper manifestHelper = new AppManifestHelper(_logger);
                _previousProgress = -1;
                bool verified = manifestHelper.VerifyFiles(registeredInstallation.InstallationLocation, (processedEntries, totalEntries, completed, error) =>
                {
                    var percent = processedEntries <= 0 ? 0 : (int)(processedEntries * 100 / totalEntries);

                    if (percent != _previousProgress)
                    {
                        _ipcMessengerService.InstallationProgress(registeredInstallation, version.Version, UpdateProgressStage.Verifying, percent, error);
                        _previousProgress = percent;
                    }
                }, _installationCancellation);

                if (!verified)
                {
                    throw new Exception("Update Verification Failure");
                }

                // Success order: the macOS touch, then the client notification, then the registry
                // is marked installed, then the rollback snapshot is passed to cleanup.
                PostInstallationOSUpdate(registeredInstallation);
                _ipcMessengerService.InstallationCompleted(registeredInstallation, false, "");
                _tdUpdaterRegistry.InstallationComplete(registeredInstallation, version);
                _cleanupService.PostInstallationCleanup(rollbackSvc, registeredInstallation);
                return true;
            }
            catch (Exception ex)
            {
                // Restores the snapshot taken above and still runs the macOS touch. It then
                // reports failure to clients, and the method returns false.
                _logger?.LogError($"Error installing update {ex}");
                _previousProgress = -1;
                rollbackSvc.UpdaterFailureRollBack((processedEntries, totalEntries, completed, error) =>
                {
                    var percent = processedEntries <= 0 ? 0 : (int)(processedEntries * 100 / totalEntries);

                    if (percent != _previousProgress)
                    {
                        _ipcMessengerService.InstallationProgress(registeredInstallation, version.Version, UpdateProgressStage.Rollback, percent, error);
                        _previousProgress = percent;
                    }
                });
                PostInstallationOSUpdate(registeredInstallation);
                _ipcMessengerService.InstallationCompleted(registeredInstallation, true, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// On macOS only, runs touch on the executable path through zsh to update its modification
        /// time. The path is passed as a separate argument and read as $1, with "zsh" filling $0,
        /// so spaces or quotes in it are not parsed by the shell. The process is not awaited, and
        /// any exception from starting it is ignored.
        /// </summary>
        private void PostInstallationOSUpdate(RegisteredInstallation installation)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                try
                {
                    var startInfo = new ProcessStartInfo()
                    {
                        FileName = "/bin/zsh",
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    };
                    startInfo.ArgumentList.Add("-c");
                    startInfo.ArgumentList.Add("touch -- \"$1\"");
                    startInfo.ArgumentList.Add("zsh");
                    startInfo.ArgumentList.Add(installation.ExecutablePath);
                    Process.Start(startInfo);
                }
                catch
                {

                }
            }
        }

        private void AppExitRequestFailure(AppExitFailure messageData)
        {
            try
            {
                var installation = _ipcMessengerService.GetRegisteredInstallation(messageData.InstallationLocation);

                // If no wait has set UpdatingInstallation yet, this dereference throws. The catch
                // below then logs it.
                if (installation?.InstallationLocation == UpdatingInstallation.InstallationLocation)
                {
                    AppExitCancellation?.Cancel();
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError($"App Exit Cancellation Error {ex}");
            }
        }

        private async Task<bool> WaitForAppExitAsync(RegisteredInstallation installation, IMessage messageData)
        {
            // Both fields are overwritten on each call, so an exit failure only cancels the latest
            // wait.
            UpdatingInstallation = installation;
            AppExitCancellation = new CancellationTokenSource();
            var updatePermission = _ipcMessengerService.CanUpdateApplication(installation, messageData.UserIdentifier, messageData.ClientId);
            if (!updatePermission.can)
            {
                InstallationRequestFailure permissionFailure = updatePermission.inProcess ? InstallationRequestFailure.UpdateInProcess : InstallationRequestFailure.NoPermission;
                _ipcMessengerService.InstallationRequestFailed(installation, messageData.UserIdentifier, messageData.ClientId, permissionFailure);
                return false;
            }

            // The exit request is sent only after the permission check passes.
            _ipcMessengerService.SendAppExitRequest(messageData.ClientId);

            // Returns false on timeout or on cancellation through AppExitCancellation. Both cases
            // are reported as NoPermission.
            if (await _ipcMessengerService.WaitForClientsClosed(installation, APPEXIT_WAIT, AppExitCancellation.Token))
            {
                return true;
            }
            else
            {
                _logger.LogWarning("Unable To Update due to open applications.");
                _ipcMessengerService.InstallationRequestFailed(installation, messageData.UserIdentifier, messageData.ClientId, InstallationRequestFailure.NoPermission);
                return false;
            }
        }

        /// <summary>
        /// Only unregisters the AppExitFailure handler. Callers use a using statement or a finally
        /// block so this runs even when the install throws.
        /// </summary>
        public void Dispose()
        {
            _ipcMessengerService.UnRegisterAppIpcMessageHandler<AppExitFailure>(AppExitRequestFailure);
        }
    }
}
