/*
 * Fetches an image from a URL as an Avalonia bitmap.
 */
using Avalonia.Media.Imaging;

namespace Briredex.Updater.HelperCore.ServiceInterfaces
{
    public interface IHttpService
    {
        Bitmap LoadFromUrl(string url);
    }
}
