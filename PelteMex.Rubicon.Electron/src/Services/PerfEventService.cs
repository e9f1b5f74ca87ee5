/*
 * Forwards performance event XML to the JavaScript host. Each HandleEvent call tags the event with
 * a new GUID and blocks until the host's "HandleEvent" callback completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.AppManager;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService("PerfEventServiceConfig")]
  internal class PerfEventService : IPerfEventHandler
  {
    private readonly JsValueConverter _valueConverter;
    private readonly Func<object, Task<object>> _handleEvent;

    public PerfEventService(IDictionary<string, object> parameters, JsValueConverter valueConverter)
    {
      _valueConverter = valueConverter;
      _handleEvent = (Func<object, Task<object>>)parameters["HandleEvent"];
    }
    
    public override void HandleEvent(string eventXml)
    {
      // A new id is made on every call, so two identical XML payloads still reach the host as
      // separate events.
      var id = Guid.NewGuid().ToString();

      // The argument object is passed without ToJsValue. Wait blocks the caller, and a failure in
      // the host is rethrown wrapped in an AggregateException.
      JsCallbackContext.RunCallback(() => _handleEvent(new PerfEventArgs()
      {
        EventXml = eventXml, Id = id
      })).Wait();
    }

    /// <summary>
    /// Holds the two values sent to the host for one event.
    /// </summary>
    private class PerfEventArgs
    {
      public string EventXml { get; set; }
      public string Id { get; set; }
    }
  }
}
