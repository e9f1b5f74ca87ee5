/*
 * Implements an event whose handlers are added and removed from script through the RegisterHandler
 * delegate, keyed by handler id in a concurrent dictionary. Raising converts the argument to a
 * script value for each handler and runs the handler through JsCallbackContext. It then passes the
 * handler's result and the original argument object to the converter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Interface.Javascript.Tasks;

namespace PelteMex.Rubicon.Electron.Services
{
	public class RubiconEvent
	{
		public Func<object, Task<object>> RegisterHandler { get; set; }
	}

	public class RubiconEvent<TEvent> : RubiconEvent, IRubiconEvent<TEvent>
	{
		private readonly JsValueConverter _valueConverter;
		private readonly ConcurrentDictionary<string, Func<object, Task<object>>> _handlers = new ConcurrentDictionary<string, Func<object, Task<object>>>();

		public RubiconEvent(JsValueConverter valueConverter)
		{
			_valueConverter = valueConverter;
			RegisterHandler = RegisterHandlerImpl;
		}

		public async Task RaiseAsync(TEvent param)
		{
			// Iterates a snapshot, so handlers added or removed while raising don't affect this
			// pass; handlers run one after another.
			foreach (var handler in _handlers.Values.ToList())
			{
				var jsParam = ObjectConverter.ToJsValue(param);
				var result = await JsCallbackContext.RunCallback(() => handler(jsParam));
				_valueConverter.ConvertTo(result, param);
			}
		}

		public void RaiseSync(TEvent param)
		{
			foreach (var handler in _handlers.Values.ToList())
			{
				var jsParam = ObjectConverter.ToJsValue(param);
				// Result blocks the calling thread until the handler's task completes.
				var result = JsCallbackContext.RunCallback(() => handler(jsParam)).Result;
				_valueConverter.ConvertTo(result, param);
			}
		}

		private Task<object> RegisterHandlerImpl(object handler)
		{
			// A handler description without type or handlerId keys throws KeyNotFoundException; a
			// type other than Add or Remove is ignored.
			var dictionary = (IDictionary<string,object>)handler;
			var type = (string) dictionary["type"];
			var handlerId = (string) dictionary["handlerId"];

			switch (type)
			{
				case "Add":
					var handlerFunc = (Func<object, Task<object>>) dictionary["handler"];
					// TryAdd keeps the existing handler when the id is already registered.
					_handlers.TryAdd(handlerId, handlerFunc);
					break;
				case "Remove":
					// Removing an id that isn't registered does nothing.
					_handlers.TryRemove(handlerId, out var value);
					break;
			}

			return TaskCache<object>.CompletedTask;
		}
	}
}
