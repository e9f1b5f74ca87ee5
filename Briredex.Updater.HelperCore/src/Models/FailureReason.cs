/*
 * Names the outcome of a download, update or repair attempt, NoError included.
 */
namespace Briredex.Updater.HelperCore.Models
{
    public enum FailureReason
    {
        NoError,
        DownloadFailed,
        UpdateFailed,
        UpdateDeclined,
        ApplicationStillOpen,
        RepairFailed
    }
}
