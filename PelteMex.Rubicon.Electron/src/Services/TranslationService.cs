/*
 * Fetches translations by running the front end's Translate callback and awaiting it. A non-string
 * answer falls back to the translatable's ToString. The culture name is fetched once through
 * GetCultureName. Both the text cache and the culture sit under one lock and are cleared together
 * by ResetCache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Common.NetStandard.RubiconInterface;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Electron.ExecutionContexts;

namespace PelteMex.Rubicon.Electron.Services
{
	/// <summary>
	/// Translates through the front end, which holds the language files. Strings without
	/// replacements are kept per key until ResetCache; a string the front end does not know
	/// falls back to its default value.
	/// </summary>
	internal class TranslationService : ITranslationService
	{
		private readonly Func<object, Task<object>> _translate;
		private readonly Func<object, Task<object>> _getCultureName;
		private readonly Dictionary<string, string> _cache = new Dictionary<string, string>();
		private CultureInfo _cultureInfo;

		public TranslationService(IDictionary<string, object> parameters)
		{
			_translate = (Func<object, Task<object>>) parameters["Translate"];
			_getCultureName = (Func<object, Task<object>>) parameters["GetCultureName"];
		}

		public void ResetCache()
		{
			lock (_cache)
			{
				_cache.Clear();
				_cultureInfo = null;
			}
		}

		public async Task<string> TranslateAsync(TranslatableString translatable)
		{
			// A string with replacements, or one with no key, is fetched from the front end on
			// every call.
			bool cacheable = translatable.Replacements == null && translatable.Key != null;
			lock (_cache)
			{
				if (cacheable && _cache.TryGetValue(translatable.Key, out var cached)) return cached;
			}
			// Two threads missing the same key can both call the front end, and the later store
			// wins.
			var text = await JsCallbackContext.RunCallback(() => _translate(translatable)).ConfigureAwait(false) as string ?? translatable.ToString();
			if (cacheable)
			{
				lock (_cache)
				{
					_cache[translatable.Key] = text;
				}
			}
			return text;
		}

		/// <summary>
		/// Blocks the caller until the front end answers.
		/// </summary>
		public string Translate(TranslatableString translatable) => TranslateAsync(translatable).Result;

		public CultureInfo GetCultureInfo()
		{
			lock (_cache)
			{
				if (_cultureInfo != null) return _cultureInfo;
			}
			var name = JsCallbackContext.RunCallback(() => _getCultureName(null)).Result as string;
			// An empty or missing name gives the invariant culture.
			var cultureInfo = string.IsNullOrEmpty(name) ? CultureInfo.InvariantCulture : new CultureInfo(name);
			lock (_cache)
			{
				_cultureInfo = cultureInfo;
			}
			return cultureInfo;
		}
	}
}
