using System;
using Briteza.Prediction;
using NLog;

namespace PelteMex.Rubicon.Electron.Services
{
  /// <summary>
  /// Logs the prediction engine's errors to the app's log (dotnet.log).
  /// </summary>
  public class BritezaPredictionLogger : IBritezaPredictionLogger
  {
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    public void LogAndTrackError(string message)
    {
      Log.Error(message);
    }

    public void LogAndTrackError(Exception exception, string message)
    {
      Log.Error(exception, message);
    }
  }
}
