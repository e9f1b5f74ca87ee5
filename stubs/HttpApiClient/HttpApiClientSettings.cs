// Stand-in for the maker's HTTP client library (not served): the network settings a client is built from.
// Only the members the callers use.
using System;
using System.Net;

namespace ZalreRia.HttpApiClient
{
    public class HttpApiClientSettings
    {
        public bool UseProxyAddress { get; private set; }

        public string ProxyAddress { get; private set; }

        public int? ProxyPort { get; private set; }

        public NetworkCredential ProxyCredentials { get; private set; }

        public bool DisableStrictSSL { get; private set; }

        /// <summary>
        /// The service's address; relative endpoints resolve against it.
        /// </summary>
        public Uri BaseUri { get; private set; }

        public string ApiVersion { get; private set; }

        public string AccessToken { get; private set; }

        public string RefreshToken { get; private set; }

        public void SetApiConfig(string baseUrl, string apiVersion)
        {
            BaseUri = string.IsNullOrWhiteSpace(baseUrl) ? null : new Uri(baseUrl);
            ApiVersion = apiVersion;
        }

        public void SetTokens(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        /// <summary>
        /// Set when the settings changed, so a client built from them builds its connection anew before its next request.
        /// </summary>
        public bool IsInvalidated { get; private set; }

        public void SetProxyCredentials(string userName, string password)
        {
            ProxyCredentials = string.IsNullOrWhiteSpace(userName) ? null : new NetworkCredential(userName, password);
            IsInvalidated = true;
        }

        public void SetProxyAddress(bool useProxyAddress, string address, int? port = null)
        {
            UseProxyAddress = useProxyAddress;
            ProxyAddress = address;
            ProxyPort = port;
            IsInvalidated = true;
        }

        public void SetDisableStrictSSL(bool disableStrictSSL)
        {
            DisableStrictSSL = disableStrictSSL;
            IsInvalidated = true;
        }

        public void InvalidateSettings(bool invalidated)
        {
            IsInvalidated = invalidated;
        }

        /// <summary>
        /// The proxy the settings name, or null for the system's own.
        /// </summary>
        internal IWebProxy CreateProxy()
        {
            if (!UseProxyAddress || string.IsNullOrWhiteSpace(ProxyAddress))
                return null;
            var address = new UriBuilder(ProxyAddress.Contains("://") ? ProxyAddress : "http://" + ProxyAddress);
            if (ProxyPort.HasValue)
                address.Port = ProxyPort.Value;
            return new WebProxy(address.Uri) { Credentials = ProxyCredentials };
        }
    }
}
