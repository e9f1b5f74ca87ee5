/*
 * Reasons a rollback request is refused. The last three names alias the first three, sharing their
 * numeric values.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
  public enum RollbackRequestFailure
  {
    OperationInProgress,
    RegisteredInstallationNotFound,
    PreviousVersionNotFound,
    AppExitFailure,
    InProgress = OperationInProgress,
    InvalidInstallation = RegisteredInstallationNotFound,
    RollbackUnavailable = PreviousVersionNotFound
  }
}
