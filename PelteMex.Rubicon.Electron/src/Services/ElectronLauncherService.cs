/*
 * Starts external programs and opens URLs on OS X and Windows through System.Diagnostics.Process.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Differentiators;
using PelteMex.Rubicon.Rubicon;
using System.Diagnostics;

namespace PelteMex.Rubicon.Electron.Services
{
  [OSX]
  [Windows]
  [IOCReady]
  [RendererService("LauncherServiceConfig")]
  public class ElectronLauncherService: ILauncherService
  {
    public void LaunchApplication(string name, string arguments)
    {
      Process.Start(name, arguments);
    }

    public void LaunchUrl(string url)
    {
      // UseShellExecute lets the operating system choose the handler for the URL, instead of
      // trying to run the URL as an executable.
      var startInfo = new ProcessStartInfo
      {
        FileName = url,
        UseShellExecute = true
      };

      Process.Start(startInfo);
    }
  }
}
