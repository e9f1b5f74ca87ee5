/*
 * Flattens a registry installation into a display model for the UI. The copying constructor reads
 * product, channel, installed and rollback data through null-conditional access, so any missing
 * part becomes null. It does not set Icon; the service that creates the model loads the bitmap.
 */
using Avalonia.Media.Imaging;
using Briredex.Updater.Common.UpdaterRegistry;

namespace Briredex.Updater.HelperCore.Models
{
    public class RegisteredApp
    {
        public RegisteredApp() { }

        public RegisteredApp(RegisteredInstallation installation)
        {
            InstallationLocation = installation.InstallationLocation;
            ExecutablePath = installation.ExecutablePath;
            IconUri = installation.IconUri;
            Title = installation.Product?.ProductName;
            Version = installation.InstalledVersion?.Version;
            // UpdateAvailable, set below, compares version Ids rather than version strings. With
            // no channel and no installed version both sides are null and it is false. With a
            // latest version but no installed version it is true.
            LatestVersion = installation.ProductChannel?.GetLatestVersion?.Version;
            // GetLatestVersion is null-checked, like the line above.
            UpdateAvailable = installation.ProductChannel?.GetLatestVersion?.Id != installation.InstalledVersion?.Id;
            Channel = installation.ProductChannel?.Channel;
            Platform = installation.ProductChannel?.Platform;
            RollbackVersion = installation.RollbackVersion?.Version;
        }

        public string InstallationLocation { get; set; }
        public string ExecutablePath { get; set; }
        public string IconUri { get; set; }
        public Bitmap Icon { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string LatestVersion { get; set; }
        public string RollbackVersion { get; set; } 
        public string Channel { get; set; }
        public string Platform { get; set; }
        public bool UpdateAvailable { get; set; }
    }
}
