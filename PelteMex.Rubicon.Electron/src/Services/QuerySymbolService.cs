/*
 * Looks up a symbol through the host and turns the answer into a QuerySymbolResult. InjectServices
 * must be called with the download service before QuerySymbol is used. QuerySymbol sends the
 * search text to the host's "QuerySymbol" callback and blocks for the reply, which it converts to
 * a result and a symbol id. It then asks the downloader to resolve that id, passing a placeholder
 * embed made from the cache manager.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.AppManager;
using PelteMex.LWData;
using PelteMex.Rubicon.Differentiators;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService("QuerySymbolServiceConfig")]
  public class QuerySymbolService : IQuerySymbolService
  {
    private readonly Func<object, Task<object>> _querySymbol;
    private readonly JsValueConverter _valueConverter;
    /// <summary>
    /// Not readonly because InjectServices sets it after construction, and QuerySymbol throws while
    /// it is still null.
    /// </summary>
    private SymbolDownloadService _downloader;

    public QuerySymbolService(IDictionary<string, object> parameters, JsValueConverter valueConverter)
    {
      _querySymbol = (Func<object, Task<object>>)parameters["QuerySymbol"];
      _valueConverter = valueConverter;
    }

    public void InjectServices(SymbolDownloadService downloader)
    {
      _downloader = downloader;
    }

    public async Task<QuerySymbolResult> QuerySymbol(string searchText, MpsMediaCacheManager cacheManager)
    {
      if (_downloader == null)
      {
        throw new System.InvalidOperationException("QuerySymbolService dependencies are not initialized");
      }

      var task = JsCallbackContext.RunCallback(() => _querySymbol(searchText.ToJsValue()));
      // The method waits synchronously for the host here even though it is async; only the resolve
      // step below is awaited.
      var result = _valueConverter.ConvertTo<RawQueryResult>(ExecutionContext.ExecuteUntilComplete(task));

      // The placeholder embed is made before resolution and passed into ResolveReference below.
      var embedLink = _downloader.CreatePlaceholderEmbed(cacheManager);

      // The predicate given to ResolveReference accepts any reference that is not null.
      return new QuerySymbolResult
      {
        Result = result.Result,
        SymbolRef = await _downloader.ResolveReference(symRef => symRef != null, result.SymbolId, embedLink)
      };
    }

    /// <summary>
    /// The shape the host's reply is converted into: the query outcome plus the id of the symbol to
    /// resolve.
    /// </summary>
    private class RawQueryResult
    {
      public QueryResult Result { get; set; }
      public string SymbolId { get; set; }
    }
  }
}
