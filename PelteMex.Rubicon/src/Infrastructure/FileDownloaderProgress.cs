/*
 * Immutable pair of a download path and a nullable progress value, both fixed at construction.
 */
namespace PelteMex.Rubicon.Infrastructure
{
    public class FileDownloaderProgress
    {
        public FileDownloaderProgress(string downloadPath, int? progress)
        {
            DownloadPath = downloadPath;
            Progress = progress;
        }

        public string DownloadPath { get; }

        public int? Progress { get; }
    }
}
