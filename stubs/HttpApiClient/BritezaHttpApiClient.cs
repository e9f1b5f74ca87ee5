// Stand-in for the maker's HTTP client library (not served): an HttpClient built from HttpApiClientSettings,
// built anew when the settings are invalidated; each request goes through the header builder when one is given.
// Only the members the callers use.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ZalreRia.HttpApiClient
{
    public class BritezaHttpApiClient
    {
        private readonly HttpApiClientSettings _settings;
        private readonly IHttpApiHeaderBuilder _headerBuilder;
        private readonly int _timeoutMilliseconds;
        private readonly object _lock = new object();
        private HttpClient _httpClient;

        public BritezaHttpApiClient(HttpApiClientSettings settings, int timeoutMilliseconds)
        {
            _settings = settings;
            _timeoutMilliseconds = timeoutMilliseconds;
        }

        // the one a container builds, with the app's header builder: HttpClient's own default timeout
        public BritezaHttpApiClient(HttpApiClientSettings settings, IHttpApiHeaderBuilder headerBuilder) : this(settings, 100000)
        {
            _headerBuilder = headerBuilder;
        }

        private HttpClient Client
        {
            get
            {
                lock (_lock)
                {
                    if (_httpClient == null || _settings.IsInvalidated)
                    {
                        _settings.InvalidateSettings(false);
                        var handler = new HttpClientHandler();
                        var proxy = _settings.CreateProxy();
                        if (proxy != null)
                            handler.Proxy = proxy;
                        else if (_settings.ProxyCredentials != null)
                            handler.DefaultProxyCredentials = _settings.ProxyCredentials;
                        if (_settings.DisableStrictSSL)
                            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
                        _httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(_timeoutMilliseconds) };
                    }
                    return _httpClient;
                }
            }
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken = default)
        {
            _headerBuilder?.BuildRequest(request, _settings);
            return Client.SendAsync(request, completionOption, cancellationToken);
        }

        public Task<HttpResponseMessage> GetAsync(string requestUri)
            => GetAsync(new Uri(requestUri, UriKind.RelativeOrAbsolute), HttpCompletionOption.ResponseContentRead);

        public Task<HttpResponseMessage> GetAsync(Uri requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken = default)
            => SendAsync(new HttpRequestMessage(HttpMethod.Get, requestUri), completionOption, cancellationToken);

        public Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken = default)
            => SendAsync(new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content }, HttpCompletionOption.ResponseContentRead, cancellationToken);

        public Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken = default)
            => SendAsync(new HttpRequestMessage(HttpMethod.Put, requestUri) { Content = content }, HttpCompletionOption.ResponseContentRead, cancellationToken);

        public Task<HttpResponseMessage> DeleteAsync(Uri requestUri, CancellationToken cancellationToken = default)
            => SendAsync(new HttpRequestMessage(HttpMethod.Delete, requestUri), HttpCompletionOption.ResponseContentRead, cancellationToken);
    }
}
