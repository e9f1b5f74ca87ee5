/*
 * Hands a print request to a JavaScript "Print" function that is supplied in the constructor
 * parameters. The print manager is wrapped as a proxy dictionary, so the JavaScript side can call
 * back into it. That dictionary is sent with the title, scaling, orientation and fixed-size flag
 * in one AtomPrintOptions object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Printing;

namespace PelteMex.Rubicon.Electron.Services
{
    public class AtomPrintService : IAtomPrintService
    {
        private readonly IObjectProxyServices _objectProxyServices;
        private readonly Func<dynamic, Task<object>> _print;

        public AtomPrintService(IDictionary<string, object> parameters,  IObjectProxyServices objectProxyServices)
        {
            _objectProxyServices = objectProxyServices;
            // The cast runs at construction, so a missing "Print" entry or one of another delegate
            // type fails here instead of at print time.
            _print = (Func<dynamic, Task<object>>)parameters["Print"];
        }

        public Task PrintAsync(IAtomPrintManager printManager, string title, PrintPageScaling printPageScaling, bool landscape)
        {
            // Both the proxy and its callback dictionary use ExecutionContext.Current. Calls the
            // JavaScript makes on printManager therefore run in the context the print was started
            // from.
            var printManagerObject = RubiconObject.BuildJsProxy(
                new ObjectProxy<IAtomPrintManager>(_objectProxyServices, printManager, ExecutionContext.Current), ExecutionContext.Current);
            var options = new AtomPrintOptions
            {
                title = title,
                printManager = printManagerObject,
                printPageScaling = printPageScaling,
                orientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait,
                hasFixedContentSizes = printManager.HasFixedContentSizes()
            };
            // The returned task is whatever RunCallback returns for the JavaScript call, so the
            // caller can await the print.
            return JsCallbackContext.RunCallback(() => _print(options));
        }
    }
}
