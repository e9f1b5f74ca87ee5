// Stand-in for the MonoMac macOS bindings, which no registry serves. The helper reaches these classes only on
// macOS, to hide from and show in the Dock; here they keep the state they are given and activate nothing.
// Only the members the helper calls.
namespace MonoMac.AppKit
{
    public enum NSApplicationActivationPolicy
    {
        Regular,
        Accessory,
        Prohibited
    }

    public enum NSApplicationActivationOptions
    {
        ActivateAllWindows = 1,
        ActivateIgnoringOtherApps = 2
    }

    public class NSApplicationDelegate
    {
    }

    public class NSApplication
    {
        public static NSApplication SharedApplication { get; private set; }

        public static void Init()
        {
            SharedApplication ??= new NSApplication();
        }

        public NSApplicationDelegate Delegate { get; set; }

        public NSApplicationActivationPolicy ActivationPolicy { get; set; }
    }

    public class NSRunningApplication
    {
        public static NSRunningApplication CurrentApplication { get; } = new NSRunningApplication();

        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
        {
            return new NSRunningApplication[0];
        }

        public bool Activate(NSApplicationActivationOptions options)
        {
            return false;
        }
    }
}
