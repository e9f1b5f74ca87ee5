/*
 * Keeps pending-update folders and the updater registry in step with installations on disk, and
 * tidies up after an install. At start and on each RegisterApp IPC message,
 * SubscribeToInstallations puts a FileSystemWatcher on the parent folder of each registered
 * installation. A delete or rename there runs InstallationWatch_Changed, which purges
 * installations whose folder is gone and then drops watchers that no registered location still
 * contains. These three paths share _watchers and lock on it. PostInstallationCleanup makes sure
 * the rollback package is on disk, deletes pending files nothing refers to, then calls the
 * rollback service's cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Briredex.Updater.Common;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.ConfigSettings;
using Briredex.Updater.Common.Extensions;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.Platform;
using Briredex.Updater.Common.UpdaterRegistry;
namespace Briredex.Updater.UpdaterCore
{
    public class CleanupService : BackgroundService
    {
        private readonly FilePathHelper _filePathHelper;
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        private readonly ConfigSettingsManager _configSettingsManager;
        private readonly DownloadHelperService _downloadHelper;
        private readonly ILogger _logger;
        /// <summary>
        /// Watchers are keyed by the full path of an installation's parent folder, so installations
        /// sharing a parent share one watcher. Every read and write of this dictionary happens
        /// under a lock on it, because watcher events arrive on other threads.
        /// </summary>
        private readonly Dictionary<string, FileSystemWatcher> _watchers = new Dictionary<string, FileSystemWatcher>();
        /// <summary>
        /// Set only once ExecuteAsync runs. Before that it is the default token, so a rollback
        /// download that PostInstallationCleanup starts earlier is not cancelled by shutdown.
        /// </summary>
        private CancellationToken _stoppingToken;

        public CleanupService(FilePathHelper filePathHelper, DownloadHelperService downloadHelper, ITDUpdaterRegistry tdUpdaterRegistry, ConfigSettingsManager configSettingsManager, ILogger<CleanupService> logger, IPCUpdaterService ipcUpdaterService)
        {
            _filePathHelper = filePathHelper;
            _tdUpdaterRegistry = tdUpdaterRegistry;
            _configSettingsManager = configSettingsManager;
            _downloadHelper = downloadHelper;
            _logger = logger;

            // A newly registered app may live in a folder that is not yet watched, so each
            // RegisterApp message reruns the subscription. The message data is not used, and
            // parents that are already watched get no second watcher.
            ipcUpdaterService.RegisterAppIpcMessageHandler<Common.IPC.UpdaterMessages.RegisterApp>(data =>
            {
                SubscribeToInstallations();
            });
        }
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger?.LogInformation("Worker running at: {time}", DateTimeOffset.Now);
            _stoppingToken = stoppingToken;
            // Waits on an awaiter built from the stopping token, and the stop message is logged
            // once that awaiter completes.
            await new CancellationTokenAwaiter(stoppingToken);
            _logger.LogInformation("Worker stopping at: {time}", DateTimeOffset.Now);
        }
        public override async Task StartAsync(CancellationToken cancellationToken)
        {
            // Watchers are created and the first registry check is run before the base class
            // starts ExecuteAsync, so _stoppingToken is still unset at this point.
            SubscribeToInstallations();
            await base.StartAsync(cancellationToken);
        }
        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            Console.WriteLine("Stopped at " + DateTime.Now.ToString());
            await base.StopAsync(cancellationToken);
        }
        /// <summary>
        /// Being async void, it cannot be awaited and its outcome cannot be seen by callers. Each
        /// of the three stages has its own try/catch, so a failure is logged and the next stage
        /// still runs.
        /// </summary>
        public async void PostInstallationCleanup(UpdateRollbackService rollbackService, RegisteredInstallation registeredInstallation)
        {
            try
            {
                // The rollback package is fetched only when its file is missing and auto download
                // is enabled. It is downloaded with progress and ready-to-install notices off,
                // using the service's stopping token.
                if (!File.Exists(registeredInstallation.RollbackVersion.DownloadLocation) && _configSettingsManager.Auto_Download)
                {
                    var rollbackResponse = await _downloadHelper.GetDownloadUpdateInfo(registeredInstallation, registeredInstallation.RollbackVersion.Version);
                    await _downloadHelper.DownloadUpdate(registeredInstallation, rollbackResponse, false, false, _stoppingToken);
                }
            }
            catch (Exception e)
            {
                _logger?.LogError($"Cleanup Service: Error archiving rollback state {e}");
            }
            try
            {
                // Lists the product's pending-updates folder. If the listing fails, for example
                // because the folder is missing, the error is logged and the whole scan is
                // skipped.
                foreach (var update in Directory.GetFiles(_filePathHelper.PendingUpdatesPath(registeredInstallation.Product.ProductId)))
                {
                    var availableUpdate = _tdUpdaterRegistry.GetLatestAvailableUpdate(registeredInstallation);
                    // Both lookups run against every registered installation, not just this one,
                    // so a file that another installation needs as its rollback or installed
                    // package is kept.
                    var matchingUpdate = _tdUpdaterRegistry.GetRegisteredInstallations().FirstOrDefault(ri => update.PathEquals(ri.RollbackVersion?.DownloadLocation));
                    var installedMatchingUpdate = _tdUpdaterRegistry.GetRegisteredInstallations().FirstOrDefault(ri => update.PathEquals(ri.InstalledVersion?.DownloadLocation));
                    try
                    {
                        // A file is deleted only when it is none of these three: the latest
                        // available update, a rollback package or an installed package. Example:
                        // installed 1.0, rollback 0.9 and latest 2.0 are all on disk alongside a
                        // leftover 1.5 zip, and only the 1.5 zip is removed.
                        if (!update.PathEquals(availableUpdate?.DownloadLocation) && matchingUpdate == null && installedMatchingUpdate == null)
                        {
                            // If a file cannot be deleted, for example because it is still open,
                            // it is passed over silently and the loop goes on to the next file.
                            File.Delete(update);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                _logger?.LogError($"Cleanup Service: Error cleaning up files {e}");
            }
            try
            {
                // Runs even when the rollback download or the file scan above failed.
                rollbackService.Cleanup();
            }
            catch (Exception e)
            {
                _logger?.LogError($"Cleanup Service: Error cleaning rollback state {e}");
            }
        }
        /// <summary>
        /// Builds watchers for folders that are not yet watched, then runs the change handler once.
        /// This purges installations that disappeared while nothing was watching, such as before
        /// the service started.
        /// </summary>
        private void SubscribeToInstallations()
        {
            try
            {
                lock (_watchers)
                {
                    foreach (var installation in _tdUpdaterRegistry.GetRegisteredInstallations())
                    {
                        var di = new DirectoryInfo(installation.InstallationLocation);
                        if (!_watchers.ContainsKey(di.Parent.FullName))
                        {
                            var w = new FileSystemWatcher(di.Parent.FullName);
                            // Many change kinds are in the filter, but only Deleted and Renamed
                            // have handlers, so an installation folder counts as gone when it is
                            // deleted or renamed away. Subfolders are not watched, which still
                            // catches the installation folder itself because it sits directly
                            // under the watched parent.
                            w.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Security;
                            w.IncludeSubdirectories = false;
                            w.EnableRaisingEvents = true;
                            w.Deleted += InstallationWatch_Changed;
                            w.Renamed += InstallationWatch_Changed;

                            _watchers.Add(di.Parent.FullName, w);
                        }
                    }
                    // The handler is called with nulls, which it ignores. The lock on _watchers is
                    // re-entrant on the same thread, so the handler and UnsubscribeInstallations
                    // can take it again here without blocking.
                    InstallationWatch_Changed(null, null);
                }
            }
            catch (Exception e)
            {
                _logger?.LogError($"Cleanup Service: Error subscribing file watcher {e}");
            }
        }
        private void UnsubscribeInstallations()
        {
            try
            {
                lock (_watchers)
                {
                    // Keys to drop are collected first, because removing entries while enumerating
                    // Keys would throw.
                    List<string> remove = new List<string>();
                    foreach (var key in _watchers.Keys)
                    {
                        // A plain substring test on the installation location decides this: a
                        // watcher is kept while the text of any registered location contains the
                        // watched folder's path.
                        if (_tdUpdaterRegistry.GetRegisteredInstallations().Where(ri => ri.InstallationLocation.Contains(key)).Count() == 0)
                        {
                            remove.Add(key);
                        }
                    }
                    foreach (var x in remove)
                    {
                        if (_watchers.TryGetValue(x, out var watcher))
                        {
                            watcher.EnableRaisingEvents = false;
                            watcher.Dispose();
                            _watchers.Remove(x);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger?.LogError($"Cleanup Service: Error unsubscribing file watcher {e}");
            }
        }

        /// <summary>
        /// Ignores sender and e, so any event, or a direct call with nulls, rechecks every
        /// registered installation. Holding the lock serializes runs that several watchers fire at
        /// once.
        /// </summary>
        private void InstallationWatch_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                lock (_watchers)
                {
                    foreach (var installation in _tdUpdaterRegistry.GetRegisteredInstallations())
                    {
                        // An installation counts as gone when its folder no longer exists. Its
                        // pending-updates folder is then deleted recursively, and a failure there
                        // is logged without stopping the registry removal.
                        if (!Directory.Exists(installation.InstallationLocation))
                        {
                            try
                            {
                                Directory.Delete(_filePathHelper.PendingUpdatesPath(installation.Product.ProductId), true);
                            }
                            catch (Exception deleteError) { _logger?.LogError("An error occurred when cleaning up files: " + deleteError.Message); }
                            // The installation's update records are removed before the
                            // installation itself, both keyed by the installation location.
                            _tdUpdaterRegistry.RemoveUpdate(installation.InstallationLocation);
                            _tdUpdaterRegistry.RemoveInstallation(installation.InstallationLocation);
                        }
                    }
                }
                // Runs after the purge, so watchers whose only installations were just removed get
                // disposed.
                UnsubscribeInstallations();
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Cleanup Service: Error during registry update {ex}");
            }
        }
    }
}
