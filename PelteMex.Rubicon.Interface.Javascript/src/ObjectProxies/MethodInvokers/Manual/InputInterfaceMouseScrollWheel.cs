/*
 * Handles calls to IInputInterface.MouseScrollWheel on a proxy by casting its instance and
 * forwarding the call synchronously. It then returns a cached completed task.
 */
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers.Manual
{
    [ManualMethodInvokerRegister(typeof(IInputInterface), "MouseScrollWheel")]
    public class InputInterfaceMouseScrollWheel : IMethodInvoker
    {
        public Task<object> Invoke(IObjectProxy proxy, object[] parameters)
        {
            var inputInterface = (IInputInterface)proxy.Instance;
            // Only the first parameter is used, and it must be a MouseWheelEvent.
            inputInterface.MouseScrollWheel((MouseWheelEvent)parameters[0]);

            return TaskCache<object>.CompletedTask;
        }
    }
}
