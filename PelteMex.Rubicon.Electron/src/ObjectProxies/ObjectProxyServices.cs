using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Electron.ObjectProxies
{
    /// <summary>
    /// Bundles the collaborators a proxy needs so they travel as one dependency. It stores
    /// the references as given, with no null checks, so callers must supply all four.
    /// </summary>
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
