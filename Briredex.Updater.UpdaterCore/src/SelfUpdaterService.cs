/*
 * Keeps the updater's own installation registered and, when asked, upgrades it in place.
 * Construction derives the download URI, product, channel, platform, version and paths from QA
 * overrides, configuration and the running assembly's location, and records them in the registry.
 * InstallUpdate(bool) looks up that entry and asks the download helper for the newest version.
 * When told to install, it downloads the package, extracts and manifest-checks it in a temp
 * folder, and moves it to a version-named folder under the installation path. It then resets
 * shared permissions across the install tree. A busy flag turns overlapping runs into no-ops, and
 * errors during a run are logged rather than thrown.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.ChecksumVerifier;
using Briredex.Updater.Common.Platform;
using Briredex.Updater.Common.UpdaterRegistry;

namespace Briredex.Updater.UpdaterCore
{
    /// <summary>
    /// If the installation being processed is TdUpdaterService, manages the update process
    /// </summary>
    public class SelfUpdaterService
    {
        private readonly ILogger _logger;
        private readonly IConfiguration _configuration;
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        private readonly DownloadHelperService _downloadHelperService;
        private UpdaterQASettings _updaterQASettings;
        private readonly FilePathHelper _filePathHelper;
        private IPCUpdaterService _ipcMessengerService;
        
        public RegisteredInstallation UpdatingInstallation;
        public TaskCompletionSource<bool> UpdateCompletion;
        /// <summary>
        /// Set before the first await and cleared in finally, so early returns and failures both
        /// release it for the next run.
        /// </summary>
        private bool bUpdating = false;
        public SelfUpdaterService(ITDUpdaterRegistry tdUpdaterRegistry,
                                  IConfiguration configuration,
                                  IPCUpdaterService ipcMessengerService,
                                  DownloadHelperService downloadHelperService,
                                  UpdaterQASettings updaterQASettings,
                                  FilePathHelper filePathHelper,
                                  ILogger<UpdateAvailableService> logger)
        {
            _logger = logger;
            _filePathHelper = filePathHelper;
            _configuration = configuration;
            _tdUpdaterRegistry = tdUpdaterRegistry;
            _ipcMessengerService = ipcMessengerService;
            _downloadHelperService = downloadHelperService;
            _updaterQASettings = updaterQASettings;
            // Runs during construction, so creating this service writes the updater's registry
            // entry. Construction throws if a required configuration value or the platform is
            // unusable.
            RegisterUpdater();
        }

        public static bool IsTdUpdaterInstallation(RegisteredInstallation installation)
        {
            // Exact string equality against the computed path: a location that differs only in
            // case or separators counts as not the updater.
            if (installation.InstallationLocation == GetInstallationPath())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// As async void, callers cannot await or observe the outcome. With downloadAndInstall
        /// false, a run only checks for an update and may log that none exists.
        /// </summary>
        public async void InstallUpdate(bool downloadAndInstall)
        {
            if(bUpdating)
            {
                return;
            }
            bUpdating = true;
            try
            {
                string path = GetInstallationPath();
                var registeredInstallation = _tdUpdaterRegistry.GetRegisteredInstallation(path);
                
                var latestAvailableVersion = await _downloadHelperService.GetLatestDownloadUpdateInfo(registeredInstallation);
                // Compares versions by case-insensitive string equality, not by order. For
                // example, installed "1.2.3" against latest "1.2.3" stops here, while any
                // differing string counts as an update.
                if (latestAvailableVersion == null ||
                    latestAvailableVersion.Version.Equals(registeredInstallation.InstalledVersion.Version, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogInformation($"No update available for {registeredInstallation.Product.ProductName}");
                    return;
                }

                if (downloadAndInstall)
                {
                    // Any download result other than UpdateDownloaded ends the run without
                    // installing.
                    if (await _downloadHelperService.DownloadUpdate(
                                            registeredInstallation,
                                            latestAvailableVersion,
                                            false, false) != DownloadResponse.UpdateDownloaded)
                    {
                        return;
                    }
                    
                    // Install errors are logged inside and not rethrown, so EnsurePermissions
                    // still runs after a failed install.
                    InstallUpdate();
                    EnsurePermissions();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Self Update Failed {ex}");
            }
            finally
            {
                bUpdating = false;
            }
        }

        private void InstallUpdate()
        {
            try
            {
                var path = GetInstallationPath();
                RegisteredInstallation installation = _tdUpdaterRegistry.GetRegisteredInstallation(path);
                // Re-reads the version and its download location from the registry instead of
                // reusing the values from the check above.
                ProductVersion version = _tdUpdaterRegistry.GetLatestAvailableUpdate(installation);
                // For example, version "2.0.1" gives <TempPath>/updater_2.0.1 for extraction and
                // <installation path>/2.0.1 as the target.
                string tempExtractFolder = Path.Combine(_filePathHelper.TempPath, "updater_" + version.Version);
                string versionPath = Path.Combine(path, version.Version);
                // An existing version folder is taken to mean that version is already installed,
                // so nothing is extracted.
                if (!Directory.Exists(versionPath))
                {
                    InstallUpdate(version, tempExtractFolder, versionPath);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Installing updater service update failed {ex}");
            }
           
        }

        private void InstallUpdate(ProductVersion version, string tmpPath, string versionPath)
        {
            try
            {
                ZipUtils.ExtractZipFile(version.DownloadLocation, tmpPath, out bool success, _logger);

                if (!success)
                {
                    throw new Exception("Update Installation failure");
                }

                var manifestHelper = new AppManifestHelper(_logger);
                // Files are verified in the temp folder before the move, so a package that fails
                // verification never appears under the installation path.
                bool bManifestVerification = manifestHelper.VerifyFiles(tmpPath, null, CancellationToken.None);

                if (!bManifestVerification)
                {
                    throw new Exception("Update Verification Failure");
                }
                // Directory.Move throws if versionPath already exists or if the two paths are on
                // different volumes; either case lands in the catch below.
                Directory.Move(tmpPath, versionPath);
            }
            catch (Exception ex)
            {
                // Both folders are removed on any failure. Each delete ignores its own errors, for
                // example when a folder was never created.
                TryCleanupDirectory(tmpPath);
                TryCleanupDirectory(versionPath);
                _logger.LogError($"Installing updater service update failed {ex}");
            }
        }

        private void TryCleanupDirectory(string path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch { }
        }

        private void RegisterUpdater()
        {
            // URI, product id and channel each take the QA value when it is non-blank, otherwise
            // the matching DownloaderSettings key. new Uri throws if the chosen string is null or
            // not an absolute URI.
            Uri baseUri = string.IsNullOrWhiteSpace(_updaterQASettings?.BaseUri) ? new Uri(_configuration["DownloaderSettings:UpdateDownloadUrl"]) : new Uri(_updaterQASettings.BaseUri);
            string productId = string.IsNullOrWhiteSpace(_updaterQASettings?.ProductId) ? _configuration["DownloaderSettings:ProductID"] : _updaterQASettings.ProductId;
            string channel = string.IsNullOrWhiteSpace(_updaterQASettings?.Channel) ? _configuration["DownloaderSettings:Channel"] : _updaterQASettings.Channel;
            string platform = GetPlatform();
            string version = GetVersion().ToString();
            string path = GetInstallationPath();
            string executable = GetExecutingPath();
            string iconPath = GetIconPath();

            var currentExecutingInstallation = _tdUpdaterRegistry.AddOrUpdateProductVersion(productId, "TD Updater", platform, channel, version);
            // Registered under the same computed path that IsTdUpdaterInstallation and
            // InstallUpdate look up, with isUpdater true and isLicensed false.
            _tdUpdaterRegistry.RegisterInstallation(path, executable, currentExecutingInstallation, baseUri.ToString(), iconPath, isLicensed: false, isUpdater: true);

        }

        private string GetIconPath()
        {
            // Resolved relative to the assembly file: /opt/app/1.0/Updater.dll with
            // ../assets/AppIcon.png gives /opt/app/1.0/assets/AppIcon.png.
            var codeBase = Assembly.GetExecutingAssembly().Location;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return Path.GetFullPath(Path.Combine(codeBase, "../assets/AppIcon.png"));
                
            }
            else
            {
                return Path.GetFullPath(Path.Combine(codeBase, $"../assets/AppIcon.png"));
            }
        }

        private static string GetInstallationPath()
        {
            // The path starts at the assembly file, so ../../ climbs two levels:
            // /opt/app/1.0/Updater.dll resolves to /opt/app, the folder that holds the version
            // folders.
            var codeBase = Assembly.GetExecutingAssembly().Location;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // Case-insensitive check for a MacOS folder:
                // /Apps/X.app/Contents/MacOS/Updater.dll climbs four levels to /Apps.
                bool bIsMacOS = codeBase.ToLower().Contains("macos");
                if (bIsMacOS)
                {
                    return Path.GetFullPath(Path.Combine(codeBase, "../../../../"));
                }
            }

            return Path.GetFullPath(Path.Combine(codeBase, "../../"));
        }

        private string GetExecutingPath()
        {
            var codeBase = Assembly.GetExecutingAssembly().Location;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                bool bIsMacOS = codeBase.ToLower().Contains("macos");
                if (bIsMacOS)
                {
                    // On macOS this stops one level below the installation path, giving
                    // /Apps/X.app in the example above. Elsewhere the executable and installation
                    // paths are identical.
                    return Path.GetFullPath(Path.Combine(codeBase, "../../../"));
                }                
            }

            return Path.GetFullPath(Path.Combine(codeBase, "../../"));
        }
     
        private Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        private string GetPlatform()
        {
            string platform;
            // Windows counts only on x64. Windows on ARM also fails the Linux test, so it reaches
            // the throw.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                platform = "OSX";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
                RuntimeInformation.OSArchitecture == Architecture.X64)
            {
                platform = "Win64";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                platform = "Linux";
            }
            else
            {
                // Only macOS, 64-bit Windows and Linux are supported. This throws during construction on
                // any other platform.
                throw new PlatformNotSupportedException();
            }
            return platform;
        }

        private void EnsurePermissions()
        {
            // Permissions are applied to the whole installation tree, not only to the newly moved
            // version folder.
            DirectoryInfo di = new DirectoryInfo(GetInstallationPath());
            try
            {
                // Each permission call has its own try, so one failing item does not stop the
                // rest.
                PlatformUtilities.SetSharedDirectoryPermissions(di);
            }
            catch { }

            // Directory enumeration itself is not guarded. An error here propagates to
            // InstallUpdate(bool), which logs it as a self-update failure.
            foreach (FileInfo file in di.GetFiles("*", SearchOption.AllDirectories))
            {
                try
                {
                    PlatformUtilities.SetSharedFilePermissions(file);
                }
                catch { }
            }
            foreach (DirectoryInfo folder in di.GetDirectories("*", SearchOption.AllDirectories))
            {
                try
                {
                    PlatformUtilities.SetSharedDirectoryPermissions(folder);
                }
                catch { }
            }
        }
    }
}
