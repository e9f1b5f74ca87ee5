/*
 * Wraps one client object, built from the proxy settings of the given FilePathHelper, and forwards
 * HTTP requests to it. Two non-virtual convenience overloads fill in defaults and delegate to the
 * virtual methods, which subclasses can override to change how every request is sent. SendAsync
 * builds an HttpRequestMessage with optional headers, while the Get, Post, Put and Delete methods
 * pass straight through.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ZalreRia.HttpApiClient;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.ProxySettingsHelper;

namespace Briredex.Updater.Common
{
    public class HttpClientService
    {
        protected readonly UpdaterApiClientSettings _updaterClientSettings;

        protected readonly BritezaHttpApiClient _httpApiClient;

        public HttpClientService(FilePathHelper filePathHelper)
        {
            _updaterClientSettings = new UpdaterApiClientSettings(filePathHelper.ProxyConfig);
            // The second argument goes to the client constructor as given.
            _httpApiClient = new BritezaHttpApiClient(_updaterClientSettings, 60000);
        }

        /// <summary>
        /// Takes content before headers and swaps them when forwarding; it always reads the full
        /// response body before completing. A call that also passes a completion option binds to
        /// the virtual overload instead.
        /// </summary>
        public Task<HttpResponseMessage> SendAsync(Uri requestUri, HttpMethod method, HttpContent content = null, Dictionary<string, List<string>> headers = null, CancellationToken cancellationToken = default(CancellationToken))
            => SendAsync(requestUri, method, headers, content, HttpCompletionOption.ResponseContentRead, cancellationToken);

        /// <summary>
        /// Uses ResponseContentRead, so the whole body is buffered before the task completes;
        /// streaming callers pass ResponseHeadersRead to the overload below.
        /// </summary>
        public Task<HttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken = default(CancellationToken))
            => GetAsync(requestUri, HttpCompletionOption.ResponseContentRead, cancellationToken);

        public virtual Task<HttpResponseMessage> SendAsync(Uri requestUri, HttpMethod method, Dictionary<string, List<string>> headers = null, HttpContent content = null, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, CancellationToken cancellationToken = default(CancellationToken))
        {
            var httpRequestMessage = CreateHttpRequestMessage(requestUri, method, headers, content);
            return _httpApiClient.SendAsync(httpRequestMessage, completionOption, cancellationToken);
        }

        public virtual Task<HttpResponseMessage> GetAsync(Uri requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _httpApiClient.GetAsync(requestUri, completionOption, cancellationToken);
        }

        public virtual Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _httpApiClient.PostAsync(requestUri, content, cancellationToken);
        }

        public virtual Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _httpApiClient.PutAsync(requestUri, content, cancellationToken);
        }

        public virtual Task<HttpResponseMessage> DeleteAsync(Uri requestUri, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _httpApiClient.DeleteAsync(requestUri, cancellationToken);
        }

        /// <summary>
        /// Each dictionary key is added with all of its values. The request headers collection
        /// rejects content headers such as Content-Type, which belong on the HttpContent instead.
        /// </summary>
        protected HttpRequestMessage CreateHttpRequestMessage(Uri requestUri, HttpMethod method, Dictionary<string, List<string>> headers, HttpContent content)
        {
            var httpRequestMessage = new HttpRequestMessage
            {
                RequestUri = requestUri,
                Method = method,
                Content = content
            };

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    httpRequestMessage.Headers.Add(header.Key, header.Value);
                }
            }

            return httpRequestMessage;
        }
    }
}
