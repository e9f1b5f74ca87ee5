namespace Briredex.Updater.Common.IPC.UpdaterMessages
{
  public enum AppRepairRequestFailure
  {
    OperationInProgress,
    RegisteredInstallationNotFound,
    AppExitFailure,
    ApplicationInUse
  }
}
