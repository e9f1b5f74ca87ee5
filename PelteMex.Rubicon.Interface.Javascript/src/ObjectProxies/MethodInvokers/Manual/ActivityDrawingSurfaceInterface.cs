/*
 * Hand-written invokers for three ActivityDrawingSurfaceInterface methods, each registered by
 * attribute under its method name; they cast the proxy's instance and arguments directly and
 * return an already completed task.
 */
using System.Threading.Tasks;
using PelteMex.Rubicon.Interface.Javascript.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers.Manual;

[ManualMethodInvokerRegister(typeof(Drawing.ActivityDrawingSurfaceInterface), "GetAtomsToRender")]
public class ActivityDrawingSurfaceInterfaceGetAtomsToRender : IMethodInvoker
{
	public Task<object> Invoke(IObjectProxy proxy, object[] parameters)
	{
		// A missing or null first argument counts as false, so GetAtomsToRender can be called with
		// no arguments; a non-bool value throws on the cast.
		var hasChildren = parameters.Length > 0 && parameters[0] != null && (bool) parameters[0];

		return Task.FromResult<object>(((Drawing.ActivityDrawingSurfaceInterface)proxy.Instance).GetAtomsToRender(hasChildren));
	}
}

[ManualMethodInvokerRegister(typeof(Drawing.ActivityDrawingSurfaceInterface), "RenderingComplete")]
public class ActivityDrawingSurfaceInterfaceRendereingComplete : IMethodInvoker
{
	public Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		((Drawing.ActivityDrawingSurfaceInterface)proxy.Instance).RenderingComplete((int) parameters[0]);
		return TaskCache<object>.CompletedTask;
	}
}

[ManualMethodInvokerRegister(typeof(Drawing.ActivityDrawingSurfaceInterface), "AppIdle")]
public class ActivityDrawingSurfaceInterfaceAppIdle : IMethodInvoker
{
	/// <summary>
	/// Two cached tasks cover both possible bool results, so each AppIdle call reuses one instead
	/// of allocating.
	/// </summary>
	static readonly Task<object> TrueTask = Task.FromResult<object>(true);
	static readonly Task<object> FalseTask = Task.FromResult<object>(false);

	public Task<object> Invoke(IObjectProxy proxy, object[] parameters)
	{
		return ((Drawing.ActivityDrawingSurfaceInterface)proxy.Instance).AppIdle((int) parameters[0]) ? TrueTask : FalseTask;
	}
}
