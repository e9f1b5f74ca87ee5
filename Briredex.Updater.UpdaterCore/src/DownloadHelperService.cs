/*
 * Gets update metadata from the update server, records it in the updater registry and downloads
 * update archives. GetDownloadUpdateInfo asks for one given version and
 * GetLatestDownloadUpdateInfo for the newest on the channel. Both fall back to registry data when
 * the request throws, and both pass what they receive through CacheUpdateInfo. DownloadUpdate
 * saves the archive as a zip under the product's pending-updates folder, reusing an existing copy
 * whose hash checks out. Concurrent calls for the same file share one DownloadTask through
 * _processingDownloads, so later callers await the first download and only add their notice flags.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Briredex.Updater.Common;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.Common.AppSettings;
namespace Briredex.Updater.UpdaterCore
{
    public class DownloadHelperService
    {
        private readonly HttpClientService _httpClient;
        private readonly IConfiguration _configuration;
        private readonly ILogger<UpdateAvailableService> _logger;
        private readonly FileDownloadHelper _downloader;
        private readonly FilePathHelper _filePathHelper;
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        private readonly IPCUpdaterService _ipcMessengerService;
        /// <summary>
        /// Maps a destination file path to its in-flight download. An entry is added before the
        /// first await in DownloadUpdate and removed in its finally block, so it exists only while
        /// that download runs.
        /// </summary>
        private readonly ConcurrentDictionary<string, DownloadTask> _processingDownloads = new ConcurrentDictionary<string, DownloadTask>();

        public DownloadHelperService(IConfiguration configuration, HttpClientService httpClient, FilePathHelper filePathHelper, ITDUpdaterRegistry tdUpdaterRegistry, IPCUpdaterService ipcMessengerService, ILogger<UpdateAvailableService> logger)
        {
            _logger = logger;
            _configuration = configuration;
            _httpClient = httpClient;
            // The file downloader is built here from the shared HTTP client and path helper rather
            // than being taken from the container.
            _downloader = new FileDownloadHelper(_httpClient, filePathHelper);
            _filePathHelper = filePathHelper;
            _tdUpdaterRegistry = tdUpdaterRegistry;
            _ipcMessengerService = ipcMessengerService;
        }
        public async Task<UpdaterProductVersionResponse> GetDownloadUpdateInfo(RegisteredInstallation installation, string version)
        {
            return await GetDownloadUpdateInfoPrivate(installation, version);
        }
        /// <summary>
        /// Refreshes registry data for the installed version with the published date set to now,
        /// and failures are only logged. CacheUpdateInfo skips a response whose version equals the
        /// installed one, ignoring case, so this writes only when the server answers with a
        /// different version. GetDownloadUpdateInfoPrivate has already tried once to cache the
        /// response, without a date.
        /// </summary>
        public async Task TryUpdateCurrentVersion(RegisteredInstallation installation)
        {
            try
            {
                var info = await GetDownloadUpdateInfo(installation, installation.InstalledVersion.Version);
                CacheUpdateInfo(installation, info, publishedDate: DateTime.UtcNow);
            }
            catch (Exception e)
            {
                _logger.LogError($"Failed to update Current Version Info {e}");
            }
        }
        /// <summary>
        /// Asks for the newest version and caches it without a published date. Any failure is
        /// logged and swallowed, so callers never see an exception.
        /// </summary>
        public async Task TryUpdateLatestVersion(RegisteredInstallation installation)
        {
            try
            {
                var info = await GetLatestDownloadUpdateInfo(installation);
                CacheUpdateInfo(installation, info);
            }
            catch (Exception e)
            {
                _logger.LogError($"Failed to update Current Version Info {e}");
            }
        }
        public async Task<UpdaterProductVersionResponse> GetLatestDownloadUpdateInfo(RegisteredInstallation installation)
        {
            return await GetLatestDownloadUpdateInfoPrivate(installation);
        }
        /// <summary>
        /// Returns NoUpdate for a null response. Otherwise it returns UpdateDownloaded when the
        /// file on disk validates or a fresh download succeeds, ErrorDownloading when the
        /// downloader returns false, and UnKnownError on any exception, including cancellation.
        /// Callers that join an existing download get that download's result.
        /// </summary>
        public async Task<DownloadResponse> DownloadUpdate(RegisteredInstallation installation, UpdaterProductVersionResponse updateResponseObject, bool reportProgress, bool reportReadyToInstall, CancellationToken cancellationToken = default)
        {
            if (updateResponseObject == null)
            {
                return DownloadResponse.NoUpdate;
            }
            var productId = installation.Product.ProductId;
            var productName = installation.Product.ProductName;
            var channelName = installation.ProductChannel.Channel;
            var platform = installation.ProductChannel.Platform;
            var version = updateResponseObject.Version;
            _logger.LogInformation("Downloading Updates for " + productId + " " + platform + " " + channelName + " " + version);
            // Channel name is cut to its first 4 characters, or fewer when shorter. Example: product
            // "P1", channel "Stable", version "2.0" gives "P1Stab2.0".
            var filename = productId + channelName.Substring(0, Math.Min(4, channelName.Length)) + version;
            var fileType = ".zip";
            // This path is also the key that identifies a download in progress, so calls with the
            // same product, channel prefix and version always join one download.
            var destinationFilePath = _filePathHelper.PendingUpdatesPath(productId) + "/" + filename + fileType;
            // Another call is already fetching this file. This call ORs in its flags so its
            // requests for progress or ready-to-install notices are honoured, then waits for and
            // returns that download's result.
            if (_processingDownloads.TryGetValue(destinationFilePath, out var downloadTask))
            {
                // The ReportProgress setter never turns a true flag back to false, and
                // HandleProgress reads the flag on each event, so progress starts flowing from
                // this point in a download that is already running.
                downloadTask.ReportProgress |= reportProgress;
                downloadTask.ReportReadyToInstall |= reportReadyToInstall;
                return await downloadTask.Task;
            }
            downloadTask = new DownloadTask
            {
                Installation = installation,
                DownloadingVersion = updateResponseObject.Version,
                ReportProgress = reportProgress,
                ReportReadyToInstall = reportReadyToInstall,
                IpcMessengerService = _ipcMessengerService,
                TaskCompletion = new TaskCompletionSource<DownloadResponse>()
            };

            // Registered before the first await, so calls that arrive during validation or
            // download find it.
            _processingDownloads.TryAdd(destinationFilePath, downloadTask);

            try
            {
                if (System.IO.File.Exists(destinationFilePath))
                {
                    _logger.LogInformation("File already exists: " + destinationFilePath + " - Comparing hashes.");
                    // An existing file is checked against the expected MD5. Progress from this
                    // check goes through the task's handler, the same as download progress.
                    var validated = await _downloader.ValidateDownload(updateResponseObject.Md5Hash, destinationFilePath, downloadTask.HandleProgress, cancellationToken);
                    // A matching file is reused without downloading, and its location is recorded
                    // in the registry.
                    if (validated)
                    {
                        if (downloadTask.ReportReadyToInstall)
                        {
                            _logger.LogInformation("Update ready to install for " + installation.Product.ProductName);
                            _ipcMessengerService.UpdateReadyToInstall(installation, version);
                        }
                        CacheUpdateInfo(installation, updateResponseObject, downloadLocation: destinationFilePath);
                        downloadTask.SetResult(DownloadResponse.UpdateDownloaded);
                        return DownloadResponse.UpdateDownloaded;
                    }
                    // A file with the wrong hash is deleted so the download starts from nothing.
                    System.IO.File.Delete(destinationFilePath);
                }

                if (await _downloader.DownloadFileAsync(updateResponseObject.Url, destinationFilePath, updateResponseObject.Md5Hash, downloadTask.HandleProgress, cancellationToken))
                {
                    // The registry gets the download location before the ready-to-install notice
                    // goes out.
                    CacheUpdateInfo(installation, updateResponseObject, downloadLocation: destinationFilePath);
                    if (downloadTask.ReportReadyToInstall)
                    {
                        _ipcMessengerService.UpdateReadyToInstall(installation, version);
                    }
                    downloadTask.SetResult(DownloadResponse.UpdateDownloaded);
                    return DownloadResponse.UpdateDownloaded;
                }
                else
                {
                    downloadTask.SetResult(DownloadResponse.ErrorDownloading);
                    return DownloadResponse.ErrorDownloading;
                }
            }
            catch (Exception e)
            {
                _logger.LogInformation($"{e}");
                // Setting the result here releases every caller that joined through
                // _processingDownloads. The exception itself is logged at information level.
                downloadTask.SetResult(DownloadResponse.UnKnownError);
                return DownloadResponse.UnKnownError;
            }
            finally
            {
                // The entry is removed whatever the outcome, so a later call starts over and
                // rechecks any file already on disk.
                _processingDownloads.TryRemove(destinationFilePath, out var _);
            }
        }

        /// <summary>
        /// Builds a response from registry data when the server cannot be used. With no version it
        /// takes the latest available update, otherwise the entry for this channel and that
        /// version. It returns null unless checksum, download URI, version and download location
        /// are all non-blank, so only entries with a recorded download location qualify. A lookup
        /// error also gives null.
        /// </summary>
        private UpdaterProductVersionResponse CreateOfflineResponse(RegisteredInstallation installation, string version = null)
        {
            try
            {
                var productVersionRegistry = String.IsNullOrWhiteSpace(version) ?
                    _tdUpdaterRegistry.GetLatestAvailableUpdate(installation) :
                    _tdUpdaterRegistry.GetProductVersion(installation.ProductChannel.Id, version);
                if (String.IsNullOrWhiteSpace(productVersionRegistry?.Checksum) ||
                    String.IsNullOrWhiteSpace(productVersionRegistry?.DownloadUri) ||
                    String.IsNullOrWhiteSpace(productVersionRegistry?.Version) ||
                    String.IsNullOrWhiteSpace(productVersionRegistry?.DownloadLocation))
                {
                    return null;
                }
                // Id is fixed at "0", and Timestamp carries the published date's Ticks as a
                // decimal string.
                var updaterProductVersion = new UpdaterProductVersionResponse()
                {
                    Id = "0",
                    Url = productVersionRegistry.DownloadUri,
                    Version = productVersionRegistry.Version,
                    Md5Hash = productVersionRegistry.Checksum,
                    ReleaseNotes = null,
                    Timestamp = productVersionRegistry.PublishedDate.Ticks.ToString()
                };
                return updaterProductVersion;
            }
            catch (Exception e)
            {
                _logger.LogError($"Offline Response Failuire {e}");
                return null;
            }
        }
        /// <summary>
        /// Asks the server about one given version for the installation's product, channel and
        /// platform, and caches any answer. When the answer is empty or the request throws, it
        /// falls back to CreateOfflineResponse with the same version.
        /// </summary>
        private async Task<UpdaterProductVersionResponse> GetDownloadUpdateInfoPrivate(RegisteredInstallation installation, string version)
        {
            try
            {
                var productId = installation.Product.ProductId;
                var channelName = installation.ProductChannel.Channel;
                var platform = installation.ProductChannel.Platform;

                // An installation's own base address, when set, takes precedence over
                // DownloaderSettings:UpdateDownloadUrl from configuration.
                var baseUrl = string.IsNullOrWhiteSpace(installation.BaseURI) ? _configuration["DownloaderSettings:UpdateDownloadUrl"] : installation.BaseURI;
                // The relative path is resolved against the base by standard URI rules, so a base
                // path that does not end in a slash loses its last segment. Only the version is
                // escaped, while platform and channel are inserted as they are.
                var downloadUpdateUrl = new Uri(new Uri(baseUrl), "api/" + productId + "/update/single?platform=" + platform + "&channel=" + channelName + "&version=" + Uri.EscapeDataString(version));
                // The token cancels after 30 seconds and is passed to the request. With
                // headers-read completion the request finishes once the headers arrive, and the
                // body is read later during parsing.
                var waitForResponse = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                var response = await _httpClient.GetAsync(downloadUpdateUrl, HttpCompletionOption.ResponseHeadersRead, waitForResponse.Token);

                var latestUpdate = _tdUpdaterRegistry.GetLatestAvailableUpdate(installation);
                var responseData = await ParseProductVersionResponse(response);
                // A null result, from a non-success or 204 answer, is not cached.
                CacheUpdateInfo(installation, responseData);
                // Any exception, including the timeout, falls back to the offline
                // response.
                return responseData ?? CreateOfflineResponse(installation, version);
            }
            catch (Exception e)
            {
                _logger.LogError($"{e}");
                return CreateOfflineResponse(installation, version);
            }
        }
        /// <summary>
        /// Asks the server for the newest version relative to the installed one and caches a newer
        /// answer with the published date set to now. Only an exception leads to the offline
        /// response, which here means the latest available update in the registry.
        /// </summary>
        private async Task<UpdaterProductVersionResponse> GetLatestDownloadUpdateInfoPrivate(RegisteredInstallation installation)
        {
            try
            {
                var productId = installation.Product.ProductId;
                var channelName = installation.ProductChannel.Channel;
                var platform = installation.ProductChannel.Platform;
                var version = installation.InstalledVersion.Version;

                var baseUrl = string.IsNullOrWhiteSpace(installation.BaseURI) ? _configuration["DownloaderSettings:UpdateDownloadUrl"] : installation.BaseURI;
                var downloadUpdateUrl = new Uri(new Uri(baseUrl), "api/" + productId + "/update/latest?platform=" + platform + "&channel=" + channelName + "&currentversion=" + Uri.EscapeDataString(version));
                var waitForResponse = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                var response = await _httpClient.GetAsync(downloadUpdateUrl, HttpCompletionOption.ResponseHeadersRead, waitForResponse.Token);

                var responseData = await ParseProductVersionResponse(response);
                // ParseProductVersionResponse returns null for any non-success status as well as
                // for 204, so a server error also lands in this branch rather than in the offline
                // fallback. The installed version is recorded with the published date set to now
                // and returned, built from the installed version's own fields.
                if (responseData == null || response.StatusCode == HttpStatusCode.NoContent)
                {
                    _tdUpdaterRegistry.AddOrUpdateProductVersion(
                            productId,
                            installation.Product.ProductName,
                            platform,
                            channelName,
                            version,
                            publishedDate: DateTime.UtcNow
                        );
                    return new UpdaterProductVersionResponse()
                    {
                        Id = "0",
                        Url = installation.InstalledVersion.DownloadUri,
                        Version = installation.InstalledVersion.Version,
                        Md5Hash = installation.InstalledVersion.Checksum,
                        ReleaseNotes = null,
                        Timestamp = installation.InstalledVersion.PublishedDate.Ticks.ToString()
                    };
                }
                CacheUpdateInfo(installation, responseData, publishedDate: DateTime.UtcNow);
                return responseData ?? CreateOfflineResponse(installation);
            }
            catch (Exception e)
            {
                _logger.LogError($"{e}");
                return CreateOfflineResponse(installation);
            }
        }

        /// <summary>
        /// Returns the parsed body for any success other than 204, and null for everything else. A
        /// body that parses to null, such as the JSON literal null, throws instead, and the callers
        /// treat that as a failed request.
        /// </summary>
        private async Task<UpdaterProductVersionResponse> ParseProductVersionResponse(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NoContent)
            {
                // Read JSON Body into Local Object
                var responseContent = await response.Content.ReadAsStringAsync();
                var responseData = JsonConvert.DeserializeObject<UpdaterProductVersionResponse>(responseContent);

                if (responseData == null)
                {
                    throw new Exception("Update check successful but parsing response failed!");
                }
                return responseData;
            }
            return null;
        }

        private async Task<UpdaterProductVersionResponse> ParseProductVersionResponse2(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NoContent)
            {
                // Read JSON Body into Local Object
                var responseContent = await response.Content.ReadAsStringAsync();
                var responseData = JsonConvert.DeserializeObject<UpdaterProductVersionResponse>(responseContent);

                if (responseData == null)
                {
                    throw new Exception("Update Check Is Successful But Parsing Response Failed!");
                }
                _logger.LogInformation("Update Found " + responseData.Version);
                return responseData;
            }
            else if (response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.NoContent)
            {
                _logger.LogInformation("No new updates. The installed version is the latest version");
                return null;
            }
            else
            {
                _logger.LogInformation("Error getting the update download information.");
                _logger.LogInformation(response.StatusCode.ToString() + " Unsuccessful response status code");
                return null;
            }
        }

        /// <summary>
        /// Writes a version from a server response to the registry. Nothing is written for a null
        /// response or for one whose version equals the installed version, compared ignoring case.
        /// Registry errors are logged at information level and swallowed, so caching never
        /// interrupts the caller.
        /// </summary>
        private void CacheUpdateInfo(RegisteredInstallation installation, UpdaterProductVersionResponse responseObject, DateTime? publishedDate = null, string downloadLocation = null)
        {
            if (responseObject == null ||
                installation.InstalledVersion.Version.Equals(responseObject.Version, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            try
            {
                var productID = installation.Product.ProductId;
                var productName = installation.Product.ProductName;
                var channelName = installation.ProductChannel.Channel;
                var platform = installation.ProductChannel.Platform;

                var version = responseObject.Version;
                var downloadUrl = responseObject.Url;
                var checksum = responseObject.Md5Hash;

                // publishedDate and downloadLocation may be null and are passed through to the
                // registry as given. A null result is only logged as a failed insert.
                var updateResult = _tdUpdaterRegistry.AddOrUpdateProductVersion(productID, productName, platform, channelName, version, publishedDate, null, downloadUrl, checksum, downloadLocation);
                if (updateResult != null)
                {
                    _logger.LogInformation($"Confirmed downloaded update exists in Product Registry Store - Product: {productName}, Version: {version}. ProductVersion Id: {updateResult.Id}");
                }
                else
                {
                    _logger.LogInformation("Could not insert data into ProductVersion table.");
                }
            }
            catch (Exception e)
            {
                _logger.LogInformation("Exception inserting/updating the newly downloaded update for " + installation.Product.ProductName + " to ProductVersion table.");
                _logger.LogInformation(e.Message);
            }
        }
    }
}
