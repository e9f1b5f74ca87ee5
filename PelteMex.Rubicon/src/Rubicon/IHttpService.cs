using System.Threading.Tasks;

namespace PelteMex.Rubicon.Rubicon
{
    // Supported HTTP methods
    public enum HttpMethod
    {
        /// <summary>
        /// Methods the service accepts; those outside this list cannot be requested.
        /// </summary>
        Delete,
        Get,
        Head,
        Options,
        Patch,
        Post,
        Put
    };

    // Encodings for converted response
    public enum HttpResponseType
    {
        /// <summary>
        /// How the response body is decoded before it is returned to the caller.
        /// </summary>
        Binary,
        Json,
        Text
    };

    /// <summary>
    /// Interface for Rubicon Atoms invoking HTTP network requests
    /// </summary>
    public interface IHttpService
    {
        /// <summary>
        /// C++ accesible mechanism for initiating an HTTP request in managed Rubicon (actions, user interaction expansion )... etc,
        /// all methods and commands require network calls.
        /// 
        /// This method hides implementation details such as which version of network API's to use...etc,
        /// along with the specific implementation details (if we're accessing an HTTP server (if determined to by our custom parsing code),
        /// or a network service (OpenUrl is available for posting through the service API).
        /// </summary>
        /// <typeparam name="T">Type of our requested response, if not a valid one, or throws exception if the type is unsupported.</typeparam>
        /// <param name="config">HTTP request bundle.</param>
        Task<HttpResponse<T>> Request<T>(HttpRequestConfig config);
    }
}
