using System.Security.Cryptography;
using Mono.Unix;
using Newtonsoft.Json;

namespace Briredex.Updater.Common.ProxySettingsHelper
{
    /// <summary>
    /// Network section of the runtime config. The nullable flags stay null when absent, and
    /// ReloadConfig treats only an explicit true as set.
    /// </summary>
    public class AppNetworkSettings
    {
        public bool? OverrideSystemProxy { get; set; } = null; // Default is 'Null', Can override with 'False' to remove all proxy dependency
        public string HttpsProxyAddress { get; set; }
        public string HttpsProxyPort { get; set; }
        public string HttpsProxyUsername { get; set; }
        public string HttpsProxyPassword { get; set; }
        public bool? DisableStrictSsl { get; set; } = null;// Default is 'Null', Can override with 'False' to enable strict ssl validation
        public bool? Encrypted { get; set; } = null;
    }
}
