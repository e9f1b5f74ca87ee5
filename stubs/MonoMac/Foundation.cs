// Stand-in for the MonoMac macOS bindings: see AppKit.cs. The preferred languages are the process's UI culture.
using System.Globalization;

namespace MonoMac.Foundation
{
    public class NSLocale
    {
        public static string[] PreferredLanguages => new[] { CultureInfo.CurrentUICulture.Name };
    }
}
