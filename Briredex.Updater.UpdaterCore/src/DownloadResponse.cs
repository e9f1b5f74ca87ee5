/*
 * Lists five named outcomes for checking for and downloading an update.
 */
namespace Briredex.Updater.UpdaterCore
{
    public enum DownloadResponse
    {
        ErrorDownloading,
        NoUpdate,
        UnKnownError,
        UpdateAvailable,
        UpdateDownloaded
    }
}
