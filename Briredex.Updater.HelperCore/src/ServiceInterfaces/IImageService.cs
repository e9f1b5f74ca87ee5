/*
 * Loads bitmaps from Avalonia assets or image files, tells URLs apart, and supplies the paths of
 * the icons and images the helper shows.
 */
using Avalonia.Media.Imaging;

namespace Briredex.Updater.HelperCore.ServiceInterfaces
{
    public interface IImageService
    {
        bool IsUrl(string uri);

        Bitmap LoadFromAvaloniaAsset(string path);

        Bitmap LoadFromImage(string path);

        string GetNotificationIconPath();

        string GetNotificationContentImagePath();

        string GetSystemTrayIconPath();

        string GetApplicationIconPath();
    }
}
