namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
  public enum InstallationRequestFailure
  {
    OperationInProgress,
    RegisteredInstallationNotFound,
    RequestedVersionNotFound,
    AppExitFailure,
    ApplicationInUse
  }
}
