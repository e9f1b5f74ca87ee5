using MonoMac.AppKit;

namespace Briredex.Updater.HelperCore
{
    /// <summary>
    /// The macOS application delegate the helper installs at start; it keeps the default behaviour.
    /// </summary>
    public class OSXAppDelegate : NSApplicationDelegate
    {
    }
}
