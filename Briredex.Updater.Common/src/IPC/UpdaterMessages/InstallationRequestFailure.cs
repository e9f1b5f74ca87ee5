/*
 * Reasons an installation request is refused, with Other as a catch-all. InProgress,
 * InvalidInstallation, NoUpdateAvailable and NoPermission alias earlier members, sharing their
 * numeric values.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
  public enum InstallationRequestFailure
  {
    OperationInProgress,
    RegisteredInstallationNotFound,
    RequestedVersionNotFound,
    AppExitFailure,
    ApplicationInUse,
    UpdateInProcess,
    UpdateFolderNotCorrectlyStructured,
    ComplianceIssue,
    Other,
    InProgress = OperationInProgress,
    InvalidInstallation = RegisteredInstallationNotFound,
    NoUpdateAvailable = RequestedVersionNotFound,
    NoPermission = ApplicationInUse
  }
}
