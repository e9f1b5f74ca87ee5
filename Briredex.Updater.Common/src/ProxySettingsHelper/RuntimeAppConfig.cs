/*
 * Root shape of the JSON config file that UpdaterApiClientSettings.ReloadConfig deserializes,
 * grouping path and network settings with a nullable verbose-logging flag.
 */
using System.Security.Cryptography;
using Mono.Unix;
using Newtonsoft.Json;

namespace Briredex.Updater.Common.ProxySettingsHelper
{
    public class RuntimeAppConfig
    {
        public AppPathConfig AppPathConfig { get; set; }
        public AppNetworkSettings AppNetworkConfig { get; set; }
        public bool? EnableVerboseLogging { get; set; } = null; // Default is 'Null'
    }
}
