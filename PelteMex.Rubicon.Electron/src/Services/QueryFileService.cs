/*
 * Passes file query options to the host's "QueryFile" callback and returns the host's string
 * answer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.LWData;
using PelteMex.Rubicon.Differentiators;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService("QueryFileServiceConfig")]
  public class QueryFileService : IQueryFileService
  {
    private readonly Func<object, Task<object>> _queryFile;

    public QueryFileService(IDictionary<string, object> parameters)
    {
      _queryFile = (Func<object, Task<object>>)parameters["QueryFile"];
    }

    public Task<string> QueryFile(QueryFileServiceOptions options)
    {
      var task = JsCallbackContext.RunCallback(() => _queryFile(options.ToJsValue()));
      // The wait happens here, synchronously, before QueryFile returns, so the returned task only
      // wraps a value already obtained.
      var res = (string)ExecutionContext.ExecuteUntilComplete(task);

      // Task.Run schedules thread-pool work that simply yields the string already in hand.
      return Task.Run(() => res);
    }
  }
}
