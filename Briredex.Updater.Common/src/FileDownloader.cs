/*
 * Download status values plus the progress event delegate. Started, Failed and Completed are
 * aliases sharing earlier values.
 */
namespace Briredex.Updater.Common
{
  public enum FileDownloadStatus
  {
    DownloadStarted,
    Downloading,
    Verifying,
    DownloadError,
    DownloadCompleted,
    Started = DownloadStarted,
    Failed = DownloadError,
    Completed = DownloadCompleted
  }

  public delegate void FileDownloadProgressEvent(FileDownloadProgress progress);
}
