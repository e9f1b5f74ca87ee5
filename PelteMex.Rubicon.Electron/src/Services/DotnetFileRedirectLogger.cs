/*
 * Sets up NLog so that messages at Info level and above from every logger go to dotnet.log in the
 * logs folder that FilePathService gives. It then routes DotnetLogger output into that same NLog
 * file.
 */
using System.IO;
using PelteMex.Rubicon.Diagnostics;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace PelteMex.Rubicon.Electron.Services
{
  public static class DotnetFileRedirectLogger
  {
    public static void SetConsoleLog(FilePathService filePathService)
    {
      var config = new LoggingConfiguration();
      var fileTarget = new FileTarget("logfile")
      {
        FileName = Path.Combine(filePathService.LogsPath, "dotnet.log")
      };

      config.AddTarget(fileTarget);

      var loggingRule = new LoggingRule("*", LogLevel.Info, fileTarget);

      config.LoggingRules.Add(loggingRule);

      // Assigning Configuration replaces any earlier NLog setup, so the "Logging Started" entry
      // below goes to the new file target.
      LogManager.Configuration = config;

      LogManager.GetCurrentClassLogger().Info("Logging Started");
      // The redirect comes after the configuration is in place, so the redirected output lands in
      // the file.
      DotnetLogger.RedirectAllOutput();
      DotnetLogger.SetExternalLogger((message) =>
      {
        LogManager.GetCurrentClassLogger().Info(message);
      });
    }
  }
}
