// Stand-in for the maker's HTTP client library (see README, "Stand-ins"): the service-header builder that the app's
// own builder derives from, with the members that builder overrides and calls.
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ZalreRia.HttpApiClient
{
    public interface IHttpApiHeaderBuilder
    {
        void BuildRequest(HttpRequestMessage request, HttpApiClientSettings httpApiClientSettings);
    }

    public class HttpApiHeaderBuilder : IHttpApiHeaderBuilder
    {
        /// <summary>
        /// A relative endpoint is resolved against the service's address, and a request to the service gets its headers.
        /// </summary>
        public void BuildRequest(HttpRequestMessage request, HttpApiClientSettings httpApiClientSettings)
        {
            if (!request.RequestUri.IsAbsoluteUri)
                request.RequestUri = BuildServiceCallUri(request.RequestUri, httpApiClientSettings);
            if (UseServiceHeaders(request.RequestUri, httpApiClientSettings))
                BuildServiceCallHeaders(request.Headers, httpApiClientSettings);
        }

        /// <summary>
        /// A request to the configured service address gets the service headers.
        /// </summary>
        protected virtual bool UseServiceHeaders(Uri requestUri, HttpApiClientSettings httpApiClientSettings)
        {
            return httpApiClientSettings?.BaseUri != null && httpApiClientSettings.BaseUri.IsBaseOf(requestUri);
        }

        protected virtual void BuildServiceCallHeaders(HttpRequestHeaders headers, HttpApiClientSettings httpApiClientSettings)
        {
            if (httpApiClientSettings.AccessToken != null && headers.Authorization == null)
                headers.Authorization = new AuthenticationHeaderValue("Bearer", httpApiClientSettings.AccessToken);
        }

        protected virtual Uri BuildServiceCallUri(Uri endpointUri, HttpApiClientSettings httpApiClientSettings)
        {
            return new Uri(httpApiClientSettings.BaseUri, endpointUri);
        }
    }
}
