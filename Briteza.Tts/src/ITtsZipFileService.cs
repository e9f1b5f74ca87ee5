/*
 * Extracts a zip file to a target path, with cancellation and optional progress reporting,
 * returning strings.
 */
using System.Collections.Generic;
using System.Threading;

namespace Briteza.Tts
{
    public interface ITtsZipFileService
    {
        IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken, ITtsOperationProgressCallback progressCallback = null);
    }
}
