/*
 * Registry of proxies by string key, with lookup, single removal and clearing.
 */
namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies
{
    public interface IObjectProxyTracker
    {
        void Track(string key, IObjectProxy proxy);
        IObjectProxy GetProxy(string key);
        void RemoveProxy(string key);
        void Clear();
    }
}
