/*
 * Downloads a file over HTTP to a temp file, checks it against an expected hash, and only then
 * moves it onto the destination path, reporting each stage through an optional progress callback.
 * DownloadFileAsync drives the whole flow: a HEAD request reads the content length, DoFileDownload
 * streams the GET body into the temp file in chunks, and ValidateDownload hashes the result. Every
 * failure, including a hash mismatch, is caught inside DownloadFileAsync and turned into a
 * DownloadError event and a false return, so callers see no exceptions. CleanUpFile deletes the
 * temp file after a mismatch.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.ChecksumVerifier;

namespace Briredex.Updater.Common
{
    /// <summary>
    /// Progress snapshot passed to the callback; a new instance is built for every event.
    /// </summary>
    public class FileDownloadProgress
    {
        public string Version;
        public bool Completed;
        public FileDownloadStatus Status;
        /// <summary>
        /// Percentage from 0 to 100, or -1 when no percentage can be given, such as when
        /// verification starts or the server sent no content length.
        /// </summary>
        public int DownloadProgress;
    }

    public class FileDownloadHelper
    {
        private readonly HttpClientService _httpClient;

        private readonly ILogger _logger = Log.ForContext<FileDownloadHelper>();

        private readonly FilePathHelper _filePathHelper;

        /// <summary>
        /// Read buffer size in bytes; a read may return fewer bytes than this.
        /// </summary>
        private const int ChunkSize = 5000;

        /// <summary>
        /// Per-read timeout in milliseconds, restarted before each chunk read, so it limits a
        /// stalled read and not the whole download.
        /// </summary>
        private const int DownloadTimeout = 30000;

        /// <summary>
        /// Milliseconds allowed for the server to send response headers, for both the HEAD and the
        /// GET request.
        /// </summary>
        private const int ServerResponseTimeout = 30000;

        public FileDownloadHelper(HttpClientService httpClient, FilePathHelper filePathHelper)
        {
            _httpClient = httpClient;
            _filePathHelper = filePathHelper;
        }

        /// <summary>
        /// Returns true only when the HEAD request succeeds, the body is written, the hash matches
        /// and the file is moved into place. A non-success HEAD status returns false without
        /// downloading.
        /// </summary>
        public async Task<bool> DownloadFileAsync(string downloadUrl, string destinationFilePath, string actualHash, FileDownloadProgressEvent progressEvent = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                progressEvent?.Invoke(new FileDownloadProgress()
                {
                    Completed = false,
                    Status = FileDownloadStatus.DownloadStarted,
                    DownloadProgress = 0 
                });

                // Builds the temp path from the destination's file name, for example "app.zip"
                // becomes "<TempPath>/app.zip.tmp", so two destinations with the same file name
                // share one temp file.
                var tempFilePath = _filePathHelper.TempPath + "/" + Path.GetFileName(destinationFilePath) + ".tmp";

                var serverResponseTimeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(ServerResponseTimeout));
                // Either the 30 second header timeout or the caller's token can cancel the HEAD
                // request.
                var responseCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(serverResponseTimeout.Token, cancellationToken);

                HttpResponseMessage responseMessage = await _httpClient.SendAsync(new Uri(downloadUrl), HttpMethod.Head, null, null, HttpCompletionOption.ResponseHeadersRead, responseCancellationTokenSource.Token);
                
                if (responseMessage.IsSuccessStatusCode)
                {
                    // The HEAD response's length is used only for the percentage; it stays null if
                    // the server omits it.
                    var contentLength = responseMessage.Content.Headers.ContentLength;
                    // Runs synchronously; if the caller cancels, the loop stops early and the
                    // partial file still goes on to verification.
                    this.DoFileDownload(tempFilePath, downloadUrl, contentLength, progressEvent, cancellationToken);
                    progressEvent?.Invoke(new FileDownloadProgress
                    {
                        Completed = false,
                        Status = FileDownloadStatus.Verifying,
                        DownloadProgress = -1
                    });
                    if (!await ValidateDownload(actualHash, tempFilePath, progressEvent, cancellationToken))
                    {
                        // The catch block below also logs this exception and emits a DownloadError
                        // event after this Verifying event, then returns false.
                        _logger?.Information("The MD5 hash do not match");
                        this.CleanUpFile(tempFilePath);
                        progressEvent?.Invoke(new FileDownloadProgress()
                        {
                            Completed = true,
                            Status = FileDownloadStatus.Verifying,
                            DownloadProgress = -1
                        });
                        throw new InvalidDownloadException("Invalid Download");
                    }
                    else
                    {
                        // The overwrite flag replaces any existing file at the destination.
                        File.Move(tempFilePath, destinationFilePath, true);
                    }
                    progressEvent?.Invoke(new FileDownloadProgress() { Completed = true, Status = FileDownloadStatus.DownloadCompleted, DownloadProgress = 100 });
                }
                else
                {
                    progressEvent?.Invoke(new FileDownloadProgress() { Completed = true, Status = FileDownloadStatus.DownloadError, DownloadProgress = 100 });
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger?.Information(ex.Message);
                _logger?.Information(ex.ToString());
                progressEvent?.Invoke(new FileDownloadProgress() { Completed = true, Status = FileDownloadStatus.DownloadError, DownloadProgress = 100 });
                return false;
            }
        }

        /// <summary>
        /// Blocks on each asynchronous call through Result, so failures arrive wrapped in an
        /// AggregateException and are handled by DownloadFileAsync's catch. The status check runs
        /// only after the body stream is opened.
        /// </summary>
        private void DoFileDownload(string filePath, string downloadUrl, long? contentLength, FileDownloadProgressEvent progressEvent = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var request = new HttpRequestMessage())
            {
                request.Method = HttpMethod.Get;
                request.RequestUri = new Uri(downloadUrl);
                // Create truncates, so no bytes of a leftover temp file remain beyond what is
                // written here.
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    var serverResponseTimeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(ServerResponseTimeout));
                    var responseCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(serverResponseTimeout.Token, cancellationToken);
                    using (var response = _httpClient.GetAsync(new Uri(downloadUrl), HttpCompletionOption.ResponseHeadersRead, responseCancellationTokenSource.Token).Result)
                    {
                        using (Stream fileStream = response.Content.ReadAsStreamAsync(cancellationToken).Result)
                        {
                            response.EnsureSuccessStatusCode();

                            long bytesDownloaded = 0;

                            const int chunkSize = ChunkSize;
                            int previousProgressPercentage = -1;
                            var bytes = new byte[chunkSize];

                            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(DownloadTimeout));
                            // The first read happens before the loop so that a zero-byte read,
                            // meaning end of stream, ends it without writing anything.
                            int bytesRead = fileStream.ReadAsync(bytes, 0, bytes.Length, cancellationTokenSource.Token).Result;
                            while (bytesRead > 0)
                            {
                                stream.Write(bytes, 0, bytesRead);
                                bytesDownloaded += bytesRead;
                                
                                // Example: with a content length of 20000, the first 5000-byte
                                // chunk gives 5000 / 20000 * 100 = 25. Without a length every
                                // chunk gives -1, which is reported once.
                                int progressPercentage = contentLength.HasValue
                                    ? (int)((float)bytesDownloaded / (float)contentLength.Value * 100): -1;
                                // An event is raised only when the whole-number percentage
                                // changes, not for every chunk.
                                if (previousProgressPercentage != progressPercentage)
                                {
                                    if (progressEvent != null)
                                        progressEvent(new FileDownloadProgress()
                                        {
                                            Completed = false,
                                            Status = FileDownloadStatus.Downloading,
                                            DownloadProgress = progressPercentage
                                        });
                                    previousProgressPercentage = progressPercentage;
                                }

                                cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(DownloadTimeout));
                                bytesRead = fileStream.ReadAsync(bytes, 0, bytes.Length, cancellationTokenSource.Token).Result;
                                
                                // Cancellation is checked after the next read, so the bytes just
                                // read are dropped and the read itself is not cancelled by the
                                // caller's token.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    break;
                                }
                            }
                            stream.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deleting a file that does not exist is skipped, so this can be called whether or not the
        /// download got as far as writing.
        /// </summary>
        public void CleanUpFile(string filePath)
        {
            _logger?.Information("Cleaning up files");

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        

        /// <summary>
        /// Does its work synchronously and wraps the result in a completed task. An empty or null
        /// hash or path returns false without reading the file. The hash is compared in Base64
        /// form.
        /// </summary>
        public Task<bool> ValidateDownload(string responseHash, string filePath,
            FileDownloadProgressEvent progressEvent = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var hashesMatch = false;

            if (!string.IsNullOrEmpty(responseHash) && !string.IsNullOrEmpty(filePath))
            {
                int previousProgress = -1;
                ChecksumVerifier.ChecksumUtility checksumUtility = new ChecksumVerifier.ChecksumUtility(false, 500);
                hashesMatch = checksumUtility.VerifyChecksumFromFile(filePath, responseHash, ChecksumFormat.Base64String,
                    (long processedEntries, long totalEntries, bool completed, bool error) =>
                    {
                        // The percentage comes from processed and total entries reported by the
                        // checksum utility, and is sent only when it changes, as during the
                        // download.
                        int progressPercentage = (int)((float)processedEntries / (float)totalEntries * 100);
                        if (previousProgress != progressPercentage)
                        {
                            progressEvent?.Invoke(new FileDownloadProgress()
                            {
                                Completed = false,
                                Status = FileDownloadStatus.Verifying,
                                DownloadProgress = progressPercentage
                            });
                            previousProgress = progressPercentage;
                        }
                    }, cancellationToken); 

            }

            _logger?.Information(hashesMatch ? "Hashes match" : "Hash do not match");

            return Task.FromResult(hashesMatch);
        }
    }
}
