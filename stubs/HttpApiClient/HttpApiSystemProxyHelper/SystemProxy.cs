// Stand-in for the maker's HTTP client library (not served): the system's proxy for an address, as the framework reads it.
using System;
using System.Net.Http;

namespace ZalreRia.HttpApiClient.HttpApiSystemProxyHelper
{
    public static class SystemProxy
    {
        /// <summary>
        /// The destination itself comes back when no proxy is set for it.
        /// </summary>
        public static Uri GetProxy(Uri destination) => HttpClient.DefaultProxy.GetProxy(destination) ?? destination;
    }
}
