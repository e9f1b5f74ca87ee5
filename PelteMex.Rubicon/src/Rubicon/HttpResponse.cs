/*
 * A generic HTTP response holding the status code and text, the headers, and a payload of type T.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon
{
    public class HttpResponse<T>
    {
        public int Status { get; set; }
        public string StatusText { get; set; }
        public T Data { get; set; }
        public IDictionary<string, string> Headers { get; set; }
    }
}
