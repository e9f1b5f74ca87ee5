/*
 * Wraps each HTTP verb of the base client in one proxy-recovery pattern: send once, treat a thrown
 * HttpRequestException or a proxy or gateway status as a sign of bad proxy settings, refresh those
 * settings, then send exactly once more. The refresh asks the IPC updater service for system proxy
 * settings for the configured update download URL and hands it ValidateProxySettings as a
 * callback. A candidate is tried on a separate test client, so trying it never touches
 * _updaterClientSettings. The reload in TryUpdateProxySettings always completes before the retry
 * is sent.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Briredex.Updater.Common;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.ProxySettingsHelper;
using ZalreRia.HttpApiClient;

namespace Briredex.Updater.UpdaterCore
{
    public class ServiceHttpClientService:HttpClientService
    {
        private readonly IPCUpdaterService _ipcUpdaterService;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Trying a candidate reloads only these test settings and sends through only this test
        /// client, never the base class's _httpApiClient.
        /// </summary>
        private readonly UpdaterApiClientSettings _testClientSettings;
        private readonly BritezaHttpApiClient _testHttpApiClient;

        public ServiceHttpClientService(
            IConfiguration configuration,FilePathHelper filePathHelper,
            IPCUpdaterService ipcUpdaterService) : base(filePathHelper)
        {
            _configuration = configuration;
            _ipcUpdaterService = ipcUpdaterService;
            _testClientSettings = new UpdaterApiClientSettings(filePathHelper.ProxyConfig);
            _testHttpApiClient = new BritezaHttpApiClient(_testClientSettings, 60000);
        }

        /// <summary>
        /// Task.Run puts the whole try, refresh and retry sequence on the thread pool; any failure
        /// of the retry, including a second HttpRequestException, is not caught and faults the
        /// returned task.
        /// </summary>
        public override Task<HttpResponseMessage> SendAsync(Uri requestUri, HttpMethod method,Dictionary<string, List<string>> headers = null, HttpContent content = null, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                HttpResponseMessage httpResponse = null;
                try
                {
                    // Each attempt builds its own HttpRequestMessage from the same arguments, so
                    // the retry never reuses a message that was already sent.
                    httpResponse = await _httpApiClient.SendAsync(CreateHttpRequestMessage(requestUri, method, headers, content),
                        completionOption, cancellationToken);
                    // A proxy or gateway status becomes an HttpRequestException so it takes the
                    // same catch path as a connection failure; for example a 502 leads to a proxy
                    // refresh and a second send, while a 404 or 500 is returned to the caller
                    // unchanged.
                    if (IsNetErrorCode(httpResponse.StatusCode))
                    {
                        throw new HttpRequestException("Proxy or Gateway Configuration Error");
                    }

                    return httpResponse;
                }
                catch (HttpRequestException)
                {
                    // A failed refresh is swallowed inside TryUpdateProxySettings, so the retry
                    // still runs, with the old settings if nothing new was loaded.
                    await TryUpdateProxySettings();

                    // The retry's status code is not checked, so a second proxy or gateway status
                    // reaches the caller as an ordinary response.
                    httpResponse = await _httpApiClient.SendAsync(CreateHttpRequestMessage(requestUri, method, headers, content),
                        completionOption, cancellationToken);
                    return httpResponse;
                }

            });
        }

        /// <summary>
        /// True for 305, 407, 502, 504, 506 and 511, the statuses read here as a proxy or gateway
        /// problem rather than an answer from the target server.
        /// </summary>
        private bool IsNetErrorCode(HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.UseProxy:
                case HttpStatusCode.ProxyAuthenticationRequired:
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.GatewayTimeout:
                case HttpStatusCode.VariantAlsoNegotiates:
                case HttpStatusCode.NetworkAuthenticationRequired:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same send, check, refresh and retry sequence as SendAsync, but the URI goes straight to
        /// _httpApiClient.GetAsync without a request message.
        /// </summary>
        public override Task<HttpResponseMessage> GetAsync(Uri requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                HttpResponseMessage httpResponse = null;
                try
                {
                    httpResponse = await _httpApiClient.GetAsync(requestUri, completionOption, cancellationToken);
                    if (IsNetErrorCode(httpResponse.StatusCode))
                    {
                        throw new HttpRequestException("Proxy or Gateway Configuration Error");
                    }

                    return httpResponse;
                }
                catch (HttpRequestException)
                {
                    await TryUpdateProxySettings();

                    httpResponse = await _httpApiClient.GetAsync(requestUri, completionOption, cancellationToken);
                    return httpResponse;
                }
            });
        }

        /// <summary>
        /// The same content instance is passed to both the first attempt and the retry.
        /// </summary>
        public override Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                HttpResponseMessage httpResponse = null;
                try
                {
                    httpResponse = await _httpApiClient.PostAsync(requestUri, content, cancellationToken);

                    if (IsNetErrorCode(httpResponse.StatusCode))
                    {
                        throw new HttpRequestException("Proxy or Gateway Configuration Error");
                    }

                    return httpResponse;
                }
                catch (HttpRequestException)
                {
                    await TryUpdateProxySettings();

                    httpResponse = await _httpApiClient.PostAsync(requestUri, content, cancellationToken);
                    return httpResponse;
                }
            });
        }

        public override Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                HttpResponseMessage httpResponse = null;
                try
                {
                    httpResponse = await _httpApiClient.PutAsync(requestUri, content, cancellationToken);

                    if (IsNetErrorCode(httpResponse.StatusCode))
                    {
                        throw new HttpRequestException("Proxy or Gateway Configuration Error");
                    }

                    return httpResponse;
                }
                catch (HttpRequestException)
                {
                    await TryUpdateProxySettings();

                    httpResponse = await _httpApiClient.PutAsync(requestUri, content, cancellationToken);
                    return httpResponse;
                }
            });
        }

        public override Task<HttpResponseMessage> DeleteAsync(Uri requestUri, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                HttpResponseMessage httpResponse = null;
                try
                {
                    httpResponse = await _httpApiClient.DeleteAsync(requestUri, cancellationToken);

                    if (IsNetErrorCode(httpResponse.StatusCode))
                    {
                        throw new HttpRequestException("Proxy or Gateway Configuration Error");
                    }

                    return httpResponse;
                }
                catch (HttpRequestException)
                {
                    await TryUpdateProxySettings();

                    httpResponse = await _httpApiClient.DeleteAsync(requestUri, cancellationToken);
                    return httpResponse;
                }
            });
        }

        /// <summary>
        /// Never throws: any failure in the IPC request or in ReloadConfig is swallowed, so the
        /// retry in each verb method still runs.
        /// </summary>
        public async Task TryUpdateProxySettings()
        {
            try
            {
                string proxySettings=await GetSystemProxySettings();
                _updaterClientSettings.ReloadConfig(proxySettings);
            }
            catch { } //intentionally kept blank
        }
        private Task<string> GetSystemProxySettings()
        {
            // The configured update download URL is both what the IPC request is made for and, in
            // ValidateProxySettings, what a candidate must fetch; a missing key yields null for
            // both.
            return _ipcUpdaterService.SendSystemProxyRequests(_configuration["DownloaderSettings:UpdateDownloadUrl"],ValidateProxySettings);
        }

        /// <summary>
        /// Loads the candidate into the test settings and fetches the update download URL through
        /// the test client; only a 2xx status counts as valid, and any exception, such as an
        /// unreachable proxy, becomes false instead of reaching the IPC service.
        /// </summary>
        private async Task<bool> ValidateProxySettings(string proxyUri)
        {
            try
            {
                // Each call overwrites the previous candidate and nothing is restored afterwards,
                // so the test client keeps the last candidate tried.
                _testClientSettings.ReloadConfig(proxyUri);
                var response=await _testHttpApiClient.GetAsync(_configuration["DownloaderSettings:UpdateDownloadUrl"]);
                if(response.IsSuccessStatusCode)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }

        }
    }
}
