/*
 * Downloads an image with the HttpClientService taken from the Splat resolver and decodes the
 * response body into an Avalonia Bitmap.
 */
using Avalonia.Media.Imaging;
using Splat;
using System;
using System.Net.Http;
using System.Threading;
using Briredex.Updater.Common;
using Briredex.Updater.HelperCore.ServiceInterfaces;

namespace Briredex.Updater.HelperCore.Services
{
    public class HttpService : IHttpService
    {
        private readonly HttpClientService _client;

        public HttpService(IReadonlyDependencyResolver iocContainer)
        {
            _client = iocContainer.GetService<HttpClientService>();
        }

        public HttpService() : this(Locator.Current)
        {
        }

        public Bitmap LoadFromUrl(string url)
        {
            // Blocks the calling thread on Result for both the request and the body stream. A new
            // CancellationToken can never be cancelled, so nothing can cut the wait short.
            HttpResponseMessage response = _client.GetAsync(new Uri(url), new CancellationToken()).Result;
            return new Avalonia.Media.Imaging.Bitmap(response.Content.ReadAsStreamAsync().Result);
        }
    }
}
