/*
 * Unpacks every file of a zip under one folder and returns their full paths in archive order.
 * Progress is counted in uncompressed bytes against the sum of all entry lengths. The callback
 * ends with one OnOperationCompleted call: cancelled true on cancellation, the exception on any
 * other failure, and neither on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Briteza.Tts;

namespace Rubicon.Tts
{
    /// <summary>
    /// Extracts voice data zips, reporting progress in bytes extracted at steps of the callback's
    /// frequency ratio, then completion, cancellation or the error.
    /// </summary>
    public class TtsZipFileService : ITtsZipFileService
    {
        public IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken, ITtsOperationProgressCallback progressCallback = null)
        {
            var extracted = new List<string>();
            try
            {
                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    // Example: with a total of 1000 and a ratio of 0.1, a report goes out once at
                    // least 100 bytes are done since the last one, and again when done reaches
                    // 1000.
                    long total = archive.Entries.Sum(e => e.Length), done = 0, reported = 0;
                    foreach (var entry in archive.Entries)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var path = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        // Directory entries have an empty Name; their folder is made above, and
                        // nothing is extracted or counted for them.
                        if (entry.Name.Length == 0)
                        {
                            continue;
                        }
                        // Existing files are overwritten.
                        entry.ExtractToFile(path, true);
                        extracted.Add(path);
                        done += entry.Length;
                        if (progressCallback != null && (done == total || done - reported >= total * progressCallback.ProgressFrequencyRatio))
                        {
                            reported = done;
                            progressCallback.OnProgressChanged(done, total);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                progressCallback?.OnOperationCompleted(true, null);
                throw;
            }
            catch (Exception ex)
            {
                progressCallback?.OnOperationCompleted(false, ex);
                throw;
            }
            progressCallback?.OnOperationCompleted(false, null);
            return extracted;
        }
    }
}
