/*
 * Keeps in-memory caches of registered apps and of apps being updated, downloaded or repaired, and
 * reconciles them with the updater registry on each call to GetRegisteredApps or GetUpdatingApps.
 * Each poll returns the cached list with a hasChanges flag, so callers can rebuild views only when
 * something differs. Progress calls from running operations replace an entry's progress and mark
 * the update list dirty. RemoveAppUpdate drops an entry from both the cache and the registry. The
 * two dirty flags start true, so the first poll of each list always reports changes.
 */
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using Briredex.Updater.Common.Extensions;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.HelperCore.Models;
using Briredex.Updater.HelperCore.ServiceInterfaces;

namespace Briredex.Updater.HelperCore.Services
{
    public class RegisteredAppService : IRegisteredAppService
    {
        private readonly IImageService _imageService;
        private readonly IHttpService _httpService;
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        /// <summary>
        /// Both polls return these list instances themselves, not copies, so later polls change
        /// what callers already hold.
        /// </summary>
        private readonly List<RegisteredApp> _registeredApps = new List<RegisteredApp>();
        private readonly List<UpdateApp> _updatingApps = new List<UpdateApp>();
        /// <summary>
        /// Set by RemoveAppUpdate and cleared by GetRegisteredApps, this flag forces the next poll
        /// to report changes.
        /// </summary>
        private bool _registeredIsDirty = true;
        private bool _updatedIsDirty = true;

        public RegisteredAppService(
            IReadonlyDependencyResolver iocContainer)
        {
            _tdUpdaterRegistry = iocContainer.GetService<ITDUpdaterRegistry>();
            _httpService = iocContainer.GetService<IHttpService>();
            _imageService = iocContainer.GetService<IImageService>();

            DisableAutoNavigation = false;
        }

        public RegisteredAppService() : this(Locator.Current)
        {

        }

        public (bool hasChanges, IEnumerable<RegisteredApp> apps) GetRegisteredApps()
        {
            IEnumerable<RegisteredInstallation> apps = _tdUpdaterRegistry?.GetRegisteredInstallations(false);

            // A count mismatch flags some additions and removals at once; the loop and
            // RemoveDeletedApps catch the rest.
            bool hasChanges = _registeredIsDirty || _registeredApps.Count != apps.Count();
            foreach (var app in apps)
            {
                // Get the RegisteredApp from the list
                RegisteredApp cachedApp = GetRegisteredApp(app.InstallationLocation);
                if (cachedApp == null)
                {
                    // An icon is loaded once, when its app first enters the cache. A URL goes
                    // through the HTTP service and blocks until downloaded; anything else is read
                    // as a local file.
                    _registeredApps.Add(new RegisteredApp(app)
                    {
                        Icon = _imageService.IsUrl(app.IconUri) ? _httpService.LoadFromUrl(app.IconUri) : _imageService.LoadFromImage(app.IconUri)
                    });
                    hasChanges = true;
                }
                else
                {
                    // Only the first differing field in this chain is refreshed per poll. For
                    // example, if both the installed and latest versions changed, Version is
                    // updated now and LatestVersion on the next call, and each of those polls sets
                    // hasChanges.
                    if (cachedApp.Version != app.InstalledVersion?.Version)
                    {
                        cachedApp.Version = app.InstalledVersion?.Version;
                        // GetLatestVersion is null-checked, like the line before.
                        cachedApp.UpdateAvailable = app.ProductChannel?.GetLatestVersion?.Id != app.InstalledVersion?.Id;
                        hasChanges = true;
                    }
                    else if (cachedApp.LatestVersion != app.ProductChannel?.GetLatestVersion?.Version)
                    {
                        cachedApp.LatestVersion = app.ProductChannel?.GetLatestVersion?.Version;
                        cachedApp.UpdateAvailable = app.ProductChannel?.GetLatestVersion?.Id != app.InstalledVersion?.Id;
                        hasChanges = true;
                    }
                    else if (cachedApp.RollbackVersion != app.RollbackVersion?.Version)
                    {
                        cachedApp.RollbackVersion = app.RollbackVersion?.Version;
                        cachedApp.UpdateAvailable = app.ProductChannel?.GetLatestVersion?.Id != app.InstalledVersion?.Id;
                        hasChanges = true;
                    }
                }
            }

            // Cached entries whose location is absent from the registry result are dropped here,
            // and any drop sets hasChanges.
            RemoveDeletedApps(apps, ref hasChanges);
            _registeredIsDirty = false;
            return (hasChanges, _registeredApps);
        }

        private void RemoveDeletedApps(IEnumerable<RegisteredInstallation> apps, ref bool changes)
        {
            // Matches are gathered first and removed in a second loop, because removing from a
            // List while enumerating it throws InvalidOperationException.
            var deletedApps = new List<RegisteredApp>();
            foreach (RegisteredApp registeredApp in _registeredApps)
            {
                if (apps.FirstOrDefault(a => a.InstallationLocation.DirectoryEquals(registeredApp.InstallationLocation)) is null)
                {
                    deletedApps.Add(registeredApp);
                }
            }

            foreach (var app in deletedApps)
            {
                _registeredApps.Remove(app);
                changes = true;
            }
        }

        /// <summary>
        /// Does the same removal for the update cache, matched against the locations of ongoing
        /// registry updates.
        /// </summary>
        private void RemoveDeletedApps(IEnumerable<ProductUpdate> apps, ref bool changes)
        {
            var deletedApps = new List<UpdateApp>();
            foreach (UpdateApp update in _updatingApps)
            {
                if (apps.FirstOrDefault(a => a.InstallationLocation.DirectoryEquals(update.InstallationLocation)) is null)
                {
                    deletedApps.Add(update);
                }
            }

            foreach (var app in deletedApps)
            {
                _updatingApps.Remove(app);
                changes = true;
            }
        }

        /// <summary>
        /// Returns null when no cached app has a location that DirectoryEquals the argument.
        /// </summary>
        public RegisteredApp GetRegisteredApp(string installationLocation)
        {
            return _registeredApps.FirstOrDefault(a => a.InstallationLocation.DirectoryEquals(installationLocation));
        }

        public UpdateApp GetAppUpdateStatus(string installationLocation)
        {
            return _updatingApps.FirstOrDefault(u => u.InstallationLocation.DirectoryEquals(installationLocation));
        }

        public (bool hasChanges, IEnumerable<UpdateApp> apps) GetUpdatingApps()
        {
            // Get a list of installationLocations for the updating programs
            IEnumerable<ProductUpdate> ongoingUpdates = _tdUpdaterRegistry?.GetOngoingUpdates();

            foreach (var update in ongoingUpdates)
            {
                // Get the UpdateApp from the list
                UpdateApp cachedUpdate = GetAppUpdateStatus(update.InstallationLocation);
                if (cachedUpdate == null)
                {
                    // The UpdateApp is built from the cached registered app at the same location,
                    // which is null if GetRegisteredApps has not cached that app yet.
                    RegisteredApp cachedApp = GetRegisteredApp(update.InstallationLocation);
                    // New entries added here set the dirty flag, so they are reported on this poll.
                    _updatingApps.Add(new UpdateApp(cachedApp)
                    {
                        Version = update.UpdateVersion,
                        Progress = new UpdateProgress
                        {
                            Error = update.IsFaulted,
                            ReasonForFailure = FailureReason.UpdateFailed
                        }
                    });
                    _updatedIsDirty = true;
                }
                else
                {
                    // For an entry already cached, only the fault flag is synced from the
                    // registry; stage and percentage come from UpdateAppProgress.
                    if (cachedUpdate.Progress.Error != update.IsFaulted)
                    {
                        cachedUpdate.Progress.Error = update.IsFaulted;
                        _updatedIsDirty = true;
                    }
                }
            }

            // The flag is copied before RemoveDeletedApps so that removals also set it. It is
            // cleared afterwards, so the next poll reports only changes made after this one.
            var hasUpdates = _updatedIsDirty;
            RemoveDeletedApps(ongoingUpdates, ref hasUpdates);

            _updatedIsDirty = false;
            return (hasUpdates, _updatingApps);
        }

        /// <summary>
        /// Returns the existing entry unchanged when the location is already tracked, ignoring the
        /// other arguments. Returns null when the registry has no installation at that location.
        /// </summary>
        public UpdateApp AddAppProgress(string installationLocation, string userIdentifier, string version, UpdateProgressStage stage, bool isDownload)
        {
            // Check if update already exists
            UpdateApp update = GetAppUpdateStatus(installationLocation);
            // If it doesn't, create it
            if (update == null)
            {
                var app = _tdUpdaterRegistry.GetRegisteredInstallation(installationLocation);
                if (app != null)
                {
                    update = new UpdateApp(app, stage)
                    {
                        UserIdentifier = userIdentifier,
                        Version = version,
                        Icon = _imageService.IsUrl(app.IconUri) ? _httpService.LoadFromUrl(app.IconUri) : _imageService.LoadFromImage(app.IconUri)
                    };
                    _updatingApps.Add(update);
                    // Downloads are kept only in this cache; other operations are also recorded in
                    // the registry with AddUpdate.
                    if (!isDownload)
                    {
                        _tdUpdaterRegistry.AddUpdate(installationLocation, app.IconUri, update.Title, update.Version);
                    }
                    _updatedIsDirty = true;
                }
            }

            return update;
        }

        /// <summary>
        /// Replaces the whole progress object, so an entry can switch between download, update and
        /// repair progress. Does nothing when the location is not tracked.
        /// </summary>
        private void UpdateAppProgress(string installationLocation, OperationProgress progress)
        {
            UpdateApp update = GetAppUpdateStatus(installationLocation);
            if (update != null)
            {
                update.Progress = progress;
                if (progress.Error)
                {
                    // A failure is also recorded in the registry through MarkUpdateAsFailed.
                    _tdUpdaterRegistry.MarkUpdateAsFailed(installationLocation);
                }
                _updatedIsDirty = true;
            }
        }

        /// <summary>
        /// The three public overloads differ only in the progress subclass they build: download,
        /// update or repair stage.
        /// </summary>
        public void UpdateAppProgress(string installationLocation, DownloadStage stage, bool error, FailureReason reason, int stageProgress)
        {
            var progress = new UpdateDownloadProgress { Error = error, ReasonForFailure = reason, Stage = stage, StageProgress = stageProgress };
            UpdateAppProgress(installationLocation, progress);
        }

        public void UpdateAppProgress(string installationLocation, UpdateProgressStage stage, bool error, FailureReason reason, int stageProgress)
        {
            var progress = new UpdateProgress { Error = error, ReasonForFailure = reason, UpdateStage = stage, StageProgress = stageProgress };
            UpdateAppProgress(installationLocation, progress);
        }

        public void UpdateAppProgress(string installationLocation, AppRepairStage stage, bool error, FailureReason reason, int stageProgress)
        {
            var progress = new RepairProgress { Error = error, ReasonForFailure = reason, RepairStage = stage, StageProgress = stageProgress };
            UpdateAppProgress(installationLocation, progress);
        }

        public void RemoveAppUpdate(string installationLocation)
        {
            // Removes every cached entry at a matching location and then the registry record. Both
            // dirty flags are set, so the next poll of each list reports a change even if nothing
            // else differs.
            _updatingApps.RemoveAll(u => u.InstallationLocation.DirectoryEquals(installationLocation));
            _tdUpdaterRegistry.RemoveUpdate(installationLocation);
            _registeredIsDirty = true;
            _updatedIsDirty = true;
        }

        public bool DisableAutoNavigation { get; set; }
    }
}
