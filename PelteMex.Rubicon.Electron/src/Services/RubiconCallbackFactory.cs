/*
 * Builds IRubiconCallback objects from typed delegates so they can be called with one untyped
 * argument and return Task<object>. Each typed overload converts the incoming value to the
 * parameter type through the JsValueConverter, invokes the delegate and adapts its result.
 * Parameterless overloads forward to a typed one and ignore the argument. Every result is a
 * RubiconCallback, so it captures the execution context current at creation.
 */
using System;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
	public class RubiconCallbackFactory : IRubiconCallbackFactory
	{
		private readonly JsValueConverter _jsValueConverter;

		public RubiconCallbackFactory(JsValueConverter jsValueConverter)
		{
			_jsValueConverter = jsValueConverter;
		}

		public IRubiconCallback Create<T>(Action<T> action)
		{
			return new RubiconCallback(o =>
			       {
				       action((T) _jsValueConverter.ConvertTo(o, typeof(T)));
				       // Synchronous actions return the cached completed task instead of
				       // allocating a new one.
				       return TaskCache<object>.CompletedTask;
			       });
		}

		public IRubiconCallback Create(Func<Task> action)
		{
			// Because the lambda returns a Task, overload resolution picks Create<T>(Func<T,
			// Task>) over the Action<T> form, so the task is awaited rather than dropped.
			return Create<object>(_ => action());
		}

		public IRubiconCallback Create<TReturn>(Func<TReturn> action)
		{
			return Create<object, TReturn>(_ => action());
		}

		public IRubiconCallback Create<TReturn>(Func<Task<TReturn>> action)
		{
			return Create<object, TReturn>(_ => action());
		}

		public IRubiconCallback Create<T>(Func<T, Task> action)
		{
			return new RubiconCallback(o =>
			                           {
				                           return action((T) _jsValueConverter.ConvertTo(o, typeof(T))).ToTaskOfObject();
			                           });
		}

		public IRubiconCallback Create<T, TReturn>(Func<T, TReturn> action)
		{
			return new RubiconCallback(o =>
			                           {
				                           return Task.FromResult<object>(action((T) _jsValueConverter.ConvertTo(o, typeof(T))));
			                           });
		}

		public IRubiconCallback Create<T, TReturn>(Func<T, Task<TReturn>> action)
		{
			return new RubiconCallback(o =>
			                           {
				                           return action((T) _jsValueConverter.ConvertTo(o, typeof(T))).ToTaskOfObject();
			                           });
		}
	}
}
