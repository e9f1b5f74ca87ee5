namespace Briredex.Updater.Common
{
  public enum FileDownloadStatus
  {
    DownloadStarted,
    Downloading,
    Verifying,
    DownloadError,
    DownloadCompleted
  }

  public delegate void FileDownloadProgressEvent(FileDownloadProgress progress);
}
