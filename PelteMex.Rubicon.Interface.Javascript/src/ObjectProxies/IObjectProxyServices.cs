/*
 * Bundles what a proxy relies on, namely parameter conversion, member lookup, the proxy registry
 * and a logger, so they travel as one object.
 */
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies
{
    public interface IObjectProxyServices
    {
        IParameterConverter ParameterConverter { get; }
        IObjectAccessor ObjectAccessor { get; }
        IObjectProxyTracker ProxyTracker { get; }
        ILogger Logger { get; }
    }
}
