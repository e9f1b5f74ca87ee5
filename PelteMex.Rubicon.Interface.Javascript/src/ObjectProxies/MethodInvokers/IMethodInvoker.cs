/*
 * Calls a method through a proxy with given arguments, returning a task.
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers
{
    public interface IMethodInvoker
    {
        Task<object> Invoke(IObjectProxy proxy, object[] parameters);
    }
}
