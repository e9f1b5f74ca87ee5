/*
 * Sends HTTP requests through the JavaScript host. Request converts the config to a JS value and
 * awaits the host's "Request" callback through JsCallbackContext. It then converts the reply into
 * an HttpResponse of the caller's type using the injected JsValueConverter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService("HttpServiceConfig")]
  public class HttpService: IHttpService
  {
    private readonly JsValueConverter _valueConverter;
    private readonly Func<object, Task<object>> _request;

    public HttpService(IDictionary<string, object> parameters, JsValueConverter valueConverter)
    {
      _valueConverter = valueConverter;
      _request = (Func<object, Task<object>>)parameters["Request"];
    }

    public async Task<HttpResponse<T>> Request<T>(HttpRequestConfig config)
    {
      var response = await JsCallbackContext.RunCallback(() => _request(config.ToJsValue()));

      // The type argument T affects only this conversion; the host receives just the config.
      return _valueConverter.ConvertTo<HttpResponse<T>>(response);
    }
  }
}
