/*
 * Creates a new RubiconEvent for each request, every one sharing the JsValueConverter this factory
 * was constructed with.
 */
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
	public class RubiconEventFactory : IRubiconEventFactory
	{
		private readonly JsValueConverter _valueConverter;

		public RubiconEventFactory(JsValueConverter valueConverter)
		{
			_valueConverter = valueConverter;
		}

		public IRubiconEvent<TEvent> Create<TEvent>() where TEvent : class
		{
			return new RubiconEvent<TEvent>(_valueConverter);
		}
	}
}
