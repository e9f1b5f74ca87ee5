/*
 * Update stages; the last four names alias Completed, Rollback and CreatingRestorePoint.
 */
namespace Briredex.Updater.Common.Models
{
  public enum UpdateProgressStage
  {
    Downloading,
    Started,
    Rollback,
    CreatingRestorePoint,
    Installing,
    Verifying,
    Completed,
    Finished = Completed,
    UpdateCompleted = Completed,
    RestoringBackup = Rollback,
    CleanupRollback = CreatingRestorePoint
  }
}
