using System.Diagnostics;
using System.IO;
using Briredex.Updater.Common.Extensions;
using Briredex.Updater.Common.Platform;
using Briredex.Updater.HelperCore.ServiceInterfaces;

namespace Briredex.Updater.HelperCore.Services
{
    /// <summary>
    /// Starts an app again after its update or repair. Every user's helper hears the message, so only
    /// the helper of the user it names starts the app.
    /// </summary>
    public class AppLaunchService : IAppLaunchService
    {
        public void LaunchApp(string userIdentifier, string executablePath)
        {
            if (!userIdentifier.PathEquals(PlatformUtilities.GetCurrentUserDirectory()) || !File.Exists(executablePath))
                return;

            System.Diagnostics.Process.Start(new ProcessStartInfo(executablePath)
            {
                WorkingDirectory = Path.GetDirectoryName(executablePath),
                UseShellExecute = false
            });
        }
    }
}
