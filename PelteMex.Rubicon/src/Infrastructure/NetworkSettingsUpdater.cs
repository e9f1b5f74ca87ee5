/*
 * Forwards network settings calls to the shared RubiconNetworkSettingsStore, passing most values
 * straight through. Two setters adapt their input first: the instance URL is turned into a Uri or
 * cleared, and the proxy address call derives an enabled flag from whether an address was given.
 */
using System;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Infrastructure
{
    [RubiconObjectProxyable]
    public class NetworkSettingsUpdater
    {
        private readonly RubiconNetworkSettingsStore _networkSettingsStore;
        
        public NetworkSettingsUpdater(RubiconNetworkSettingsStore networkSettingsStore)
        {
            _networkSettingsStore = networkSettingsStore;
        }

        public void SetApiConfig(string baseUrl, string apiVersion)
        {
            _networkSettingsStore.SetApiConfig(baseUrl, apiVersion);
        }

        public void SetInstanceUrl(string instanceUrl)
        {
            try
            {
                // Blank or whitespace input clears the instance URI, and a string that Uri rejects
                // lands in the catch and clears it too. In both cases GetBaseAddress then falls
                // back to BaseUri.
                _networkSettingsStore.InstanceUri = string.IsNullOrWhiteSpace(instanceUrl) ? null : new Uri(instanceUrl);
            }
            catch
            {
                _networkSettingsStore.InstanceUri = null;
            }
        }

        public void SetProxyCredentials(string username, string password)
        {
            _networkSettingsStore.SetProxyCredentials(username, password);
        }

        public void SetProxyAddress(string address, int? port)
        {
            // The first argument enables the proxy only for a non-empty address; null or "" passes
            // false along with the port.
            _networkSettingsStore.SetProxyAddress(!string.IsNullOrEmpty(address), address, port);
        }

        public void SetDisableStrictSSL(bool disable)
        {
            _networkSettingsStore.SetDisableStrictSSL(disable);
        }

        public void SetTokens(string accessToken, string refreshToken)
        {
            _networkSettingsStore.SetTokens(accessToken, refreshToken);
        }

        public void SetStudentLogin(StudentLogin studentLogin)
        {
            _networkSettingsStore.SetStudentLogin(studentLogin);
        }
    }
}
