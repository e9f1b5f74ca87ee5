// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// Kinds of exit request: leave a running activity, or exit the application.
    /// </summary>
    public enum ExitRequestType
    {
        TryExitRun,
        ExitApp,
        ExitAppAlwaysExit
    }
}
