/*
 * Asks the system proxy settings which proxy serves a destination URL and returns it as a string,
 * or null when there is none or anything fails.
 */
using System;
using ZalreRia.HttpApiClient.HttpApiSystemProxyHelper;

namespace Briredex.Updater.Common.ProxySettingsHelper
{
    public class SystemProxyResolver
    {
        public static string ResolveSystemProxy(string destination)
        {
            try
            {
                var destinationUri = new Uri(destination);
                var proxyUri = SystemProxy.GetProxy(destinationUri);
                // A proxy equal to the destination itself is treated as no proxy.
                if (proxyUri.Equals(destinationUri) || string.IsNullOrWhiteSpace(proxyUri.ToString()))
                {
                    return null;
                }

                return proxyUri.ToString();
            }
            catch
            {
                return null;
            }
        }
    }
}
