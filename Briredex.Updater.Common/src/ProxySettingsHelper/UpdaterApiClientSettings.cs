/*
 * Loads proxy and SSL settings from a JSON config file into the inherited HTTP client settings.
 * ReloadConfig applies values only when the file text hashes differently from the last load, then
 * calls InvalidateSettings.
 */
using Newtonsoft.Json;
using System.IO;
using ZalreRia.HttpApiClient;
namespace Briredex.Updater.Common.ProxySettingsHelper
{
    public class UpdaterApiClientSettings : HttpApiClientSettings
    {
        private string _configPath;
        /// <summary>
        /// Hash of the last applied config text; null before the first load, or after a load whose
        /// read failed.
        /// </summary>
        private int? _settingsHash;

        public UpdaterApiClientSettings(string configPath) : base()
        {
            _configPath = configPath;
        }

       public void ReloadConfig(string proxyUri = null)
        {
            if (File.Exists(_configPath))
            {
                var settings = new RuntimeAppConfig();
                int? settingsHash = null;
                try
                {
                    var settingsString = File.ReadAllText(_configPath);
                    settings = JsonConvert.DeserializeObject<RuntimeAppConfig>(settingsString);
                    // string.GetHashCode can differ between processes, so this hash is only
                    // compared within one run.
                    settingsHash = settingsString.GetHashCode();
                }
                catch
                {
                }

                // A failed read leaves settingsHash null. After a good load, one failure therefore
                // applies defaults from the empty config, while repeated failures count as
                // unchanged and are skipped.
                if (_settingsHash != settingsHash)
                {
                    _settingsHash = settingsHash;

                    TryParseInt(settings?.AppNetworkConfig?.HttpsProxyPort, out int? portValue);
                    var password = settings?.AppNetworkConfig?.HttpsProxyPassword;
                    if (settings != null)
                    if (settings.AppNetworkConfig?.Encrypted == true)
                    {
                        if (!string.IsNullOrWhiteSpace(settings?.AppNetworkConfig?.HttpsProxyPassword))
                        {
                            // The stored password is decrypted only when Encrypted is true;
                            // otherwise it is used as written.
                            password = CryptoService.Decrypt(settings?.AppNetworkConfig?.HttpsProxyPassword, "PROXY_PASSWORD_KEY_PLACEHOLDER");
                        }
                    }
                    
                    this.SetProxyCredentials(settings?.AppNetworkConfig?.HttpsProxyUsername, password);

                    // Example: if the file's OverrideSystemProxy is null and proxyUri is given,
                    // proxyUri is used; if it is true, the file's address and port win.
                    if ((settings == null || settings.AppNetworkConfig?.OverrideSystemProxy != true) && !string.IsNullOrWhiteSpace(proxyUri))
                    {
                        this.SetProxyAddress(true, proxyUri);
                    }
                    else
                    {
                        this.SetProxyAddress(
                            (settings?.AppNetworkConfig?.OverrideSystemProxy).GetValueOrDefault(),
                            settings?.AppNetworkConfig?.HttpsProxyAddress,
                            portValue);
                    }


                    this.SetDisableStrictSSL(settings?.AppNetworkConfig?.DisableStrictSsl == true);
                    this.InvalidateSettings(true);
                }
            }
        }

        private void TryParseInt(string value, out int? result)
        {
            result = null;
            if (int.TryParse(value, out int portValue))
            {
                result = portValue;
            }
        }
    }
}
