/*
 * Reasons a repair request is refused. InProgress, InValidInstallation and NoPermission share
 * values with earlier members, so a value cannot be told apart by name.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
  public enum AppRepairRequestFailure
  {
    OperationInProgress,
    RegisteredInstallationNotFound,
    AppExitFailure,
    ApplicationInUse,
    UpdateInProcess,
    RepairFolderNotCorrectlyStructured,
    InProgress = OperationInProgress,
    InValidInstallation = RegisteredInstallationNotFound,
    NoPermission = ApplicationInUse
  }
}
