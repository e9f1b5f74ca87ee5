using System.Collections.Concurrent;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

namespace PelteMex.Rubicon.Electron.ObjectProxies
{
    /// <summary>
    /// Live proxies by instance key, so a proxy dictionary passed back from JavaScript finds its .NET instance. An
    /// unknown key gives null.
    /// </summary>
    public class ObjectProxyTracker : IObjectProxyTracker
    {
        private readonly ConcurrentDictionary<string, IObjectProxy> _proxies = new ConcurrentDictionary<string, IObjectProxy>();

        public void Track(string key, IObjectProxy proxy)
        {
            _proxies[key] = proxy;
        }

        public IObjectProxy GetProxy(string key)
        {
            return _proxies.TryGetValue(key, out var proxy) ? proxy : null;
        }

        public void RemoveProxy(string key)
        {
            _proxies.TryRemove(key, out _);
        }

        public void Clear()
        {
            _proxies.Clear();
        }
    }
}
