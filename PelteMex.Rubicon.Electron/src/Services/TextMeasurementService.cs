/*
 * Answers measure and split requests by running the front end's callbacks, which are looked up by
 * name in the parameters, inside JsCallbackContext and then converting the answers. Measurements
 * are cached by request and splits never are. The lock is held only for the lookup and the store,
 * so two threads asking for the same uncached request can both call the front end, and the later
 * answer wins.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
	/// <summary>
	/// Measures and splits text by asking the front end, which lays text out with its own fonts.
	/// Measurements are kept per request (text and font), so each is asked for once.
	/// </summary>
	internal class TextMeasurementService : ITextMeasurementService
	{
		private readonly JsValueConverter _valueConverter;
		private readonly Func<object, Task<object>> _measureText;
		private readonly Func<object, Task<object>> _splitAt;
		private readonly Func<object, Task<object>> _splitAtExact;
		/// <summary>
		/// Keyed by the request object, so cache hits depend on TextMeasureRequest's equality.
		/// Entries are never removed.
		/// </summary>
		private readonly Dictionary<TextMeasureRequest, TextMeasurement> _measurements = new Dictionary<TextMeasureRequest, TextMeasurement>();

		public TextMeasurementService(IDictionary<string, object> parameters, JsValueConverter valueConverter)
		{
			_valueConverter = valueConverter;
			// A missing key throws KeyNotFoundException and a delegate of another type throws
			// InvalidCastException, so a bad parameter set fails here rather than on a later call.
			_measureText = (Func<object, Task<object>>) parameters["MeasureText"];
			_splitAt = (Func<object, Task<object>>) parameters["SplitAt"];
			_splitAtExact = (Func<object, Task<object>>) parameters["SplitAtExact"];
		}

		public TextMeasurement MeasureText(TextMeasureRequest measureRequest)
		{
			lock (_measurements)
			{
				if (_measurements.TryGetValue(measureRequest, out var cached)) return cached;
			}
			// Blocks on Result until the front end answers. No lock is held while it waits.
			var result = JsCallbackContext.RunCallback(() => _measureText(measureRequest));
			var measurement = ((IRendererValueConverter) _valueConverter).ConvertTo<TextMeasurement>(result.Result);
			lock (_measurements)
			{
				_measurements[measureRequest] = measurement;
			}
			return measurement;
		}

		public int SplitAt(TextSplitRequest splitRequest) => Split(_splitAt, splitRequest);

		public int SplitAtExact(TextSplitRequest splitRequest) => Split(_splitAtExact, splitRequest);

		private int Split(Func<object, Task<object>> split, TextSplitRequest splitRequest)
		{
			var result = JsCallbackContext.RunCallback(() => split(splitRequest));
			// The split position comes back from the front end and is converted to an int.
			return ((IRendererValueConverter) _valueConverter).ConvertTo<int>(result.Result);
		}
	}
}
