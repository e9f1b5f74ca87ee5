/*
 * Reads and writes settings through two script functions supplied under the TryGetSetting and
 * SetSetting keys. Both operations run their function through JsCallbackContext and block until
 * its task finishes. A read converts the reply into a value and a found flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Settings;

namespace PelteMex.Rubicon.Electron.Services
{
	internal class SettingsService : ISettingsService
	{
		private readonly JsValueConverter _valueConverter;
		private readonly Func<object, Task<object>> _tryGetSetting;
		private readonly Func<object, Task<object>> _setSetting;

		public SettingsService(IDictionary<string, object> parameters, JsValueConverter valueConverter)
		{
			_valueConverter = valueConverter;
			// A missing key throws KeyNotFoundException, and a value of another delegate type
			// fails the cast, both during construction.
			_tryGetSetting = (Func<object, Task<object>>) parameters["TryGetSetting"];
			_setSetting = (Func<object, Task<object>>) parameters["SetSetting"];
		}

		private class TryGetSettingReturn
		{
			public string Value { get; set; }
			public bool HasSetting { get; set; }
		}

		public bool TryGetSetting(string name, out string value)
		{
			var result = JsCallbackContext.RunCallback(() => _tryGetSetting(name));
			// Result blocks until the script reply arrives; the reply is converted into the
			// private TryGetSettingReturn shape.
			var ret = ((IRendererValueConverter) _valueConverter).ConvertTo<TryGetSettingReturn>(result.Result);
			value = ret.Value;
			return ret.HasSetting;
		}

		private class SetSettingArgs
		{
			public string Name { get; set; }
			public string Value { get; set; }
		}

		public void SetSetting(string name, string value)
		{
			// Wait blocks the caller until the script side has finished storing the setting.
			JsCallbackContext.RunCallback(() => _setSetting(new SetSettingArgs {Name = name, Value = value})).Wait();
		}
	}
}
