/*
 * Bundles the four collaborators a proxy needs, namely the parameter converter, object accessor,
 * proxy tracker and logger, into one IObjectProxyServices value that ObjectProxy and the method
 * invokers receive. The constructor stores each argument as given, and the properties are
 * read-only afterwards.
 */
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Interop.Javascript.ObjectProxies
{
    public class ObjectProxyServices : IObjectProxyServices
    {
        public ObjectProxyServices(IParameterConverter parameterConverter, IObjectAccessor objectAccessor, IObjectProxyTracker proxyTracker, ILogger logger)
        {
            ParameterConverter = parameterConverter;
            ObjectAccessor = objectAccessor;
            ProxyTracker = proxyTracker;
            Logger = logger;
        }

        public IParameterConverter ParameterConverter { get; }

        public IObjectAccessor ObjectAccessor { get; }

        public IObjectProxyTracker ProxyTracker { get; }

        public ILogger Logger { get; }
    }
}
