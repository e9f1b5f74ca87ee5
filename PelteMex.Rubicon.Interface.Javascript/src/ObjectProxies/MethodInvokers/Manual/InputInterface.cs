/*
 * Hand-written invokers for the IInputInterface drag, mouse and key methods, each registered by
 * attribute under its method name. The four drag invokers await the async call, so its exceptions
 * end up in the returned task, then yield null. The mouse and key invokers call synchronously and
 * return a shared completed task. Arguments are cast as they arrive, so a wrong type or too few
 * arguments throws.
 */
using System;
using System.Threading.Tasks;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using PelteMex.Rubicon.Input;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers.Manual;

[ManualMethodInvokerRegister(typeof(IInputInterface), "DragDrop")]
public class InputInterfaceDragDrop : IMethodInvoker
{
	public async Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		// Index 0 must hold a MouseEvent and index 1 a DragItem; a missing element throws inside
		// the async method, so it surfaces through the returned task.
		await ((IInputInterface)proxy.Instance).DragDrop((MouseEvent)parameters[0], (DragItem)parameters[1]);
		return null;
	}
}

[ManualMethodInvokerRegister(typeof(IInputInterface), "DragEnter")]
public class InputInterfaceDragEnter : IMethodInvoker
{
	public async Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		await ((IInputInterface)proxy.Instance).DragEnter((MouseEvent)parameters[0], (DragItem)parameters[1]);
		return null;
	}
}

[ManualMethodInvokerRegister(typeof(IInputInterface), "DragLeave")]
public class InputInterfaceDragLeave : IMethodInvoker
{
	public async Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		await ((IInputInterface)proxy.Instance).DragLeave((MouseEvent)parameters[0], (DragItem)parameters[1]);
		return null;
	}
}

[ManualMethodInvokerRegister(typeof(IInputInterface), "DragOver")]
public class InputInterfaceDragOver : IMethodInvoker
{
	public async Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		await ((IInputInterface)proxy.Instance).DragOver((MouseEvent)parameters[0], (DragItem)parameters[1]);
		return null;
	}
}

[ManualMethodInvokerRegister(typeof(IInputInterface), "MouseDown")]
public class InputInterfaceMouseDown : IMethodInvoker
{
	/// <summary>
	/// Runs synchronously, so an exception from MouseDown or from the cast is thrown from Invoke
	/// itself rather than stored in a task.
	/// </summary>
	public Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		((IInputInterface)proxy.Instance).MouseDown((MouseEvent)parameters[0]);
		return TaskCache<object>.CompletedTask;
	}
}

[ManualMethodInvokerRegister(typeof(IInputInterface), "MouseUp")]
public class InputInterfaceMouseUp : IMethodInvoker
{
	public Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		((IInputInterface)proxy.Instance).MouseUp((MouseEvent)parameters[0]);
		return TaskCache<object>.CompletedTask;
	}
}

[ManualMethodInvokerRegister(typeof(IInputInterface), "MouseMove")]
public class InputInterfaceMouseMove : IMethodInvoker
{
	public Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		((IInputInterface)proxy.Instance).MouseMove((MouseEvent)parameters[0]);
		return TaskCache<object>.CompletedTask;
	}
}

[ManualMethodInvokerRegister(typeof(IInputInterface), "MouseDoubleClick")]
public class InputInterfaceMouseDoubleClick : IMethodInvoker
{
	public Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		((IInputInterface)proxy.Instance).MouseDoubleClick((MouseEvent)parameters[0]);
		return TaskCache<object>.CompletedTask;
	}
}

[ManualMethodInvokerRegister(typeof(IInputInterface), "KeyDown")]
public class InputInterfaceMouseKeyDown : IMethodInvoker
{
	/// <summary>
	/// Takes a KeyboardEvent at index 0 rather than a MouseEvent.
	/// </summary>
	public Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		((IInputInterface)proxy.Instance).KeyDown((KeyboardEvent)parameters[0]);
		return TaskCache<object>.CompletedTask;
	}
}

[ManualMethodInvokerRegister(typeof(IInputInterface), "KeyUp")]
public class InputInterfaceMouseKeyUp : IMethodInvoker
{
	public Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		((IInputInterface)proxy.Instance).KeyUp((KeyboardEvent)parameters[0]);
		return TaskCache<object>.CompletedTask;
	}
}
