/*
 * Wraps an exception together with the HttpResponseMessage that came with it, reusing the inner
 * message and keeping the original as InnerException.
 */
using System;
using System.Net.Http;

namespace PelteMex.Rubicon.Infrastructure
{
    public class FileDownloadServiceHttpException : Exception
    {
        public HttpResponseMessage ResponseMessage { get; }

        public FileDownloadServiceHttpException(Exception ex, HttpResponseMessage responseMessage) : base(ex.Message, ex)
        {
            ResponseMessage = responseMessage;
        }
    }
}
