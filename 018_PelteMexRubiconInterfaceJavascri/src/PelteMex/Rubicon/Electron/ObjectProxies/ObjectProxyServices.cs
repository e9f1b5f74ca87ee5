using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

namespace PelteMex.Rubicon.Electron.ObjectProxies
{
    /// <summary>
    /// Bundles the three collaborators a proxy needs so they travel as one dependency. It stores
    /// the references as given, with no null checks, so callers must supply all three.
    /// </summary>
    public class ObjectProxyServices : IObjectProxyServices
    {
        public ObjectProxyServices(IParameterConverter parameterConverter, IObjectAccessor objectAccessor, IObjectProxyTracker proxyTracker)
        {
            ParameterConverter = parameterConverter;
            ObjectAccessor = objectAccessor;
            ProxyTracker = proxyTracker;
        }

        public IParameterConverter ParameterConverter { get; }

        public IObjectAccessor ObjectAccessor { get; }

        public IObjectProxyTracker ProxyTracker { get; }
    }
}
