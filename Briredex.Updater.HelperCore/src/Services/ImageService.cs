/*
 * Loads images for the UI, either as Avalonia assets or as files on disk, and builds
 * platform-specific paths to icons in the assets folder beside the application. Both loaders
 * return null on any failure instead of throwing, so callers must check for null.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Splat;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Briredex.Updater.HelperCore.ServiceInterfaces;

namespace Briredex.Updater.HelperCore.Services
{
    public class ImageService : IImageService
    {
        private readonly IAssetLoader _assets;

        public ImageService(IReadonlyDependencyResolver iocContainer)
        {
            _assets = iocContainer.GetService<IAssetLoader>();
        }

        public ImageService() : this(Locator.Current)
        {
        }

        public bool IsUrl(string uri)
        {
            return uri != null && uri.StartsWith("http");
        }

        public Bitmap LoadFromAvaloniaAsset(string path)
        {
            try
            {
                return new Avalonia.Media.Imaging.Bitmap(_assets.Open(new Uri(path)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Bitmap LoadFromImage(string path)
        {
            try
            {
                return new Bitmap(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetNotificationIconPath()
        {
            // BaseDirectory ends with a separator, so GetDirectoryName removes only that separator
            // and returns the application directory itself.
            string directory = Path.GetDirectoryName(AppContext.BaseDirectory);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return Path.Combine(directory, "assets/AppIcon.ico");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return Path.Combine(directory, "assets/AppIcon.png");
            }
            // Platforms other than Windows and macOS have no icon path and get an empty string.
            return string.Empty;
        }

        public string GetNotificationContentImagePath()
        {
            string directory = Path.GetDirectoryName(AppContext.BaseDirectory);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return Path.Combine(directory, "assets/AppIcon.png");
            }
            // Only Windows gets a content image; every other platform, macOS included, gets an
            // empty string.
            return string.Empty;
        }

        public string GetSystemTrayIconPath()
        {
            string directory = Path.GetDirectoryName(AppContext.BaseDirectory);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return Path.Combine(directory, "assets/TrayIcon.ico");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return Path.Combine(directory, "assets/TrayIcon.png");
            }

            return string.Empty;
        }
        public string GetApplicationIconPath()
        {
            return Path.Combine(Path.GetDirectoryName(AppContext.BaseDirectory), "assets/AppIcon.png");
        }
    }
}
