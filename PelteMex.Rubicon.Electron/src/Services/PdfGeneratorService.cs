/*
 * Produces PDF bytes by handing page render data to the JavaScript host. GeneratePdfAsync packs
 * the pages and the JPEG flag into one JS value and runs the host's "GeneratePdf" callback through
 * JsCallbackContext. GeneratePdf blocks on that same task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;
using RubiconInterface.Javascript.AtlasMiddlewareInterface;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService(nameof(Atlas.PdfGeneratorService))]
  public class PdfGeneratorService : IPdfGeneratorService
  {
    // We need to cache the function provided by the host in the constructor: see https://github.com/electron/edge-js/issues/8
    private readonly Func<object, Task<object>> _generatePdf;
    
    public PdfGeneratorService(IDictionary<string, object> parameters)
    {
      _generatePdf = (Func<object, Task<object>>)parameters["GeneratePdf"];
    }
    
    public Task<byte[]> GeneratePdfAsync(IEnumerable<PrintPageRenderData> pages, bool useJpegCompression)
    {
      // The anonymous object is converted as a whole, so the pages reach the host inside it, and
      // the host's reply is converted to a byte array.
      return JsCallbackContext.RunCallback(() => _generatePdf(new
      {
        pages, useJpegCompression
      }.ToJsValue()))
        .ToTaskOf<byte[]>();
    }

    public byte[] GeneratePdf(IEnumerable<PrintPageRenderData> pages, bool useJpegCompression)
    {
      var sync = GeneratePdfAsync(pages, useJpegCompression);
      
      // Result blocks the calling thread until the host finishes, and a failure is rethrown
      // wrapped in an AggregateException.
      return sync.Result;
    }
  }
}
