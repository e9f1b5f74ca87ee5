/*
 * Options for one HTTP request. Method starts as Get unless it is set, while Timeout and
 * ResponseType start null.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon
{
    public class HttpRequestConfig
    {
        public string Url { get; set; }
        public IDictionary<string, string> Headers { get; set; }
        public IDictionary<string, string> Params { get; set; }
        public HttpMethod? Method { get; set; } = HttpMethod.Get;
        public int? Timeout { get; set; }
        public HttpResponseType? ResponseType { get; set; }
    }
}
