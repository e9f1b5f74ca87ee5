/*
 * Listens for user setting change messages and pushes each changed value into the subsystem that
 * uses it: language and symbol preferences, speech and audio cue options, text highlighting, the
 * input method, scanning, and design grid preferences. TrackSettingsChanges subscribes the tracker
 * to a provider, and from then on each published message reaches Handle. Handle reloads the
 * settings cache and then checks the changed keys one by one. Speech and audio cue keys carry the
 * current OS name as a prefix, added by GetOSSettingKey. The three language keys go through
 * UpdateSearchLanguages, which rebuilds all three languages together. Input changes go through the
 * input manager that was captured when the tracker was built.
 */
using System;
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using Common.NetStandard;
using Brevity;
using PelteMex.Core;
using System.Drawing;
using System.Linq;
using PelteMex.AtlasCore.NetStandard.Platform;
using ColorConverter = Common.NetStandard.ColorConverter;

namespace PelteMex.Rubicon.Settings
{
	public class SettingsChangeTracker : IWeakMessageHandler<UserSettingsChangedMessage>
	{
		private readonly IAppMngr _appMngr;
		private readonly DesignManager _designManager;
		private readonly PelteMex.Rubicon.Input.InputManager _inputManager;

		public SettingsChangeTracker(IAppMngr appMngr, DesignManager designManager)
		{
			_appMngr = appMngr;
			_designManager = designManager;
			// The input manager is fetched once here, and that same instance serves every later
			// input method update and scanning reload.
			_inputManager = InputManagerFactory.Instance();
		}

		/// <summary>
		/// Nothing is handled until this runs. The explicit interface implementation of Handle is
		/// only reached through this subscription.
		/// </summary>
		public void TrackSettingsChanges(IUserSettingsProvider settingsProvider)
		{
			settingsProvider.SettingChanged.Subscribe(this);
		}

		/// <summary>
		/// If any of these keys appears in a change, ReloadInputMethodSettings runs. A new scanning
		/// or switch setting must be added to this list, or changing it will not reach the input
		/// manager until the input method is selected again.
		/// </summary>
		private string[] ScanningSettings = new[]
		{
			"HighlightColor",
			"HighlightStyle",
			"ScanningHighlightColor",
			"ScanningHighlightStyle",
			"MousePauseHighlightColor",
			"MousePauseHighlightStyle",
			"TouchExitHighlightColor",
			"TouchExitHighlightStyle",
			"TouchEnterHoldTime",
			"TouchEnterReleaseTime",
			"TouchExitHoldTime",
			"ScanningZoom",
			"ScanningUpALevel",
			"ScanningPattern",
			"ScanningNumPasses",
			"ScanningSpeedMSec",
			"MousePauseSelectType",
			"MousePauseHoldTime",
			"ScanType",
			"ScanningMenuLayout",
			"ScanningPostPassAction",
			"ScanMsgWnd",
			"ScanButtonNoAction",
			"ScanButtonNoLabel",
			"ScanningDelayMSec",
			"ScanAfterSel",
			"ScanAfterPage",
			"ScanAfterSpeak",
			"ScanFromLast",
			"Switch1Key",
			"Switch2Key"
		};

		/// <summary>
		/// The cache is reloaded first, so the per-key assignments to SettingsCache below come
		/// after the reload and are not replaced by it. Each block below runs only when its TryGet
		/// call returns true. The middle argument is the default given to that call.
		/// </summary>
		void IWeakMessageHandler<UserSettingsChangedMessage>.Handle(UserSettingsChangedMessage message)
		{
			_appMngr.SettingsCache.LoadSettings();
			var changes = message.Changes;

			// Any one of the three keys is enough, because UpdateSearchLanguages reads all three
			// from the stored settings and from the change.
			if (changes.ContainsAnyKey("SearchLanguage", "Line1Language", "Line2Language"))
			{
				UpdateSearchLanguages(changes);
			}
			if (changes.TryGetString("SymbolOrderFamilies", string.Empty, out var orderFamilyList))
				LWDataManager.LanguageManager.SetSymbolOrderFamilies(orderFamilyList);
			if (changes.TryGetString("SymbolLibrarySettings", string.Empty, out var symLibSettings))
			{
				LWDataManager.LanguageManager.SetSymbolLibraryList(symLibSettings);
			}
			if (changes.TryGetString("SymbolOrderForm", string.Empty, out var symOrderForm))
			{
				LWDataManager.LanguageManager.SetSymbolOrderForm(symOrderForm);
			}
			if (changes.TryGetString("SymbolOrderGender", string.Empty, out var symOrderGender))
			{
				LWDataManager.LanguageManager.SetSymbolOrderGender(symOrderGender);
			}
			if (changes.TryGetString("SymbolOrderSkin", string.Empty, out var symOrderSkin))
			{
				LWDataManager.LanguageManager.SetSymbolOrderSkin(symOrderSkin);
			}
			if (changes.TryGetString("SymbolOrderAge", string.Empty, out var symOrderAge))
			{
				LWDataManager.LanguageManager.SetSymbolOrderAge(symOrderAge);
			}
			// The out argument overwrites this initial Off. UpdateSymbolPreferences runs after the
			// filter is set so that it sees the new value.
			MaturityFilterEnum filterEnum = MaturityFilterEnum.Off;
			if (changes.TryGetEnum("SymbolMaturityFilter", MaturityFilterEnum.Off, out filterEnum))
			{
				LWDataManager.LanguageManager.MaturityFilter = filterEnum;
				LWDataManager.LanguageManager.UpdateSymbolPreferences();
			}
			if (changes.TryGetBoolean("SymbolUseMono", false, out bool useMono))
			{
				LWDataManager.LanguageManager.UseMonoFlag = useMono;
			}
			if (changes.TryGetBoolean("SpeakAudioCue", false, out bool speakAudioCue))
			{
				_appMngr.SettingsCache.SpeakAudioCue = speakAudioCue;
			}
			// Keys here are specific to the OS. If CurrentOS formats as "Win", the key read is
			// "WinAudioCueVolume". The defaults are 100 for the volume settings, 0 for the rate
			// settings and null for the voice settings.
			if (changes.TryGetInteger(GetOSSettingKey("AudioCueVolume"), 100, out int audioCueVolume))
			{
				_appMngr.SoundManager.AudioCueVolume = audioCueVolume;
			}
			if (changes.TryGetInteger(GetOSSettingKey("AudioCueRate"), 0, out int audioCueRate))
			{
				_appMngr.SoundManager.AudioCueRate = audioCueRate;
			}
			if (changes.TryGetString(GetOSSettingKey("AudioCueVoice"), null, out string audioCueVoice))
			{
				_appMngr.SoundManager.AudioCueVoice = audioCueVoice;
			}
			if (changes.TryGetInteger(GetOSSettingKey("SpeechRate"), 0, out int speechRate))
			{
				_appMngr.SoundManager.TTSRate = speechRate;
			}
			if (changes.TryGetString(GetOSSettingKey("SpeechVoice"), null, out string speechVoice))
			{
				_appMngr.SoundManager.TTSVoice = speechVoice;
			}
			if (changes.TryGetInteger(GetOSSettingKey("SpeechVolume"), 100, out int speechVolume))
			{
				_appMngr.SoundManager.TTSVolume = speechVolume;
			}
			// The stored string is parsed by TryParseEnum. An unrecognised string such as "abc"
			// yields SentenceAndWord.
			if (changes.TryGetString("TextHighlightType", TTSHighlightType.SentenceAndWord.ToString(), out string textHighlightType))
			{
				_appMngr.SettingsCache.TextHighlightType = TryParseEnum<TTSHighlightType>(TTSHighlightType.SentenceAndWord.ToString(), textHighlightType);
			}
			if (changes.TryGetString("TextHighlightStyle1", TTSRangeHighlightType.Bold.ToString(), out string textHighlightStyle1))
			{
				_appMngr.SettingsCache.TextHighlightStyle1 = TryParseEnum<TTSRangeHighlightType>(TTSRangeHighlightType.Bold.ToString(), textHighlightStyle1);
			}
			// FromColorString gives a nullable colour. When the string cannot be parsed, Color.Red
			// is used.
			if (changes.TryGetString("TextHighlightColor1", "#FFE50000", out string textHighlightColor1))
			{
				var color = ColorConverter.FromColorString(textHighlightColor1);
				_appMngr.SettingsCache.TextHighlightColor1 = color.HasValue ? color.Value : Color.Red;
			}
			if (changes.TryGetString("TextHighlightStyle2", TTSRangeHighlightType.None.ToString(), out string textHighlightStyle2))
			{
				// An unrecognised style string falls back to None, the default passed to
				// TryParseEnum.
				_appMngr.SettingsCache.TextHighlightStyle2 = TryParseEnum<TTSRangeHighlightType>(TTSRangeHighlightType.None.ToString(), textHighlightStyle2);
			}
			if (changes.TryGetString("TextHighlightColor2", "#FF000000", out string textHighlightColor2))
			{
				// When this string cannot be parsed, Color.White is used.
				var color = ColorConverter.FromColorString(textHighlightColor2);
				_appMngr.SettingsCache.TextHighlightColor2 = color.HasValue ? color.Value : Color.White;
			}

			if (changes.TryGetString("InputMethod", null, out var inputMethodString))
			{
				// Any unparseable or null input method string falls back to Mouse.
				if (!InputMethodType.TryParse(inputMethodString, out InputMethodType inputMethod))
				{
					inputMethod = InputMethodType.Mouse;
				}

				// The cache is updated before TryUpdateInputMethod, so a window that reloads its
				// input method reads the new type from the cache.
				_appMngr.SettingsCache.InputMethodType = inputMethod;
				TryUpdateInputMethod(inputMethod);
			}

			// Anytime any scanning settings change, reload the input method so that it picks up the changes
			// without having to select it.
			if (changes.ContainsAnyKey(ScanningSettings))
			{
				// When one message changes both InputMethod and a scanning key, the input method
				// is switched first and the scanning settings are reloaded afterwards.
				ReloadInputMethodSettings();
			}

			// Preferences are reloaded before the open windows are invalidated, so the windows
			// redraw with the new grid, ruler and unit values.
			if (changes.ContainsAnyKey("GridVisible", "GridSpacing", "SnapToGrid", "SpraySpacing", "ShowRulers", "DisplayUnits"))
			{
				_designManager.LoadPrefsFromSettings();
				_designManager.InvalidateOpenWindows();
			}
		}

		/// <summary>
		/// Resolves an enum in three steps: the settings string, then the default string, then the
		/// enum's lowest value. Example: settingsValue "xyz" fails, the default "Bold" parses, and
		/// Bold is returned. The generic Enum.TryParse is case-sensitive, and it also accepts
		/// numeric strings even when no member has that value. Enum.GetValues orders by value, so
		/// "first" means the smallest value. An enum with no members throws when GetValue(0) is
		/// called.
		/// </summary>
		private TEnum TryParseEnum<TEnum>(string defaultValue, string settingsValue) where TEnum : struct
		{
			// The enum's first value is the last fallback
			TEnum original = (TEnum)System.Enum.GetValues(typeof(TEnum)).GetValue(0);

			// First, try to parse the updated settings value
			if (System.Enum.TryParse(settingsValue, out TEnum parsed))
			{
				return parsed;
			}

			// Next, try to parse the original default value
			if (System.Enum.TryParse(defaultValue, out TEnum defaultParsed))
			{
				return defaultParsed;
			}

			// Finally, return the original value
			return original;
		}

		/// <summary>
		/// Starts from the language values stored in settings and overrides them with any values
		/// present in the change. It then repairs null combinations and writes to CultureBoss only
		/// when something differs. Any exception is logged and rethrown, so Handle stops and the
		/// settings after the language block in that message are not applied.
		/// </summary>
		private void UpdateSearchLanguages(ChangedUserSettings changes)
		{
			try
			{
				Console.WriteLine($"Are Settings Initialized?: {LWDataManager.Settings != null}");
				Console.WriteLine($"Are Settings Initialized?: {LWDataManager.LanguageManager?.CultureBoss != null}");
				Console.WriteLine($"Language 1 Setting {LWDataManager.Settings.GetString("Line1Language")}");
				Console.WriteLine($"Language 2 Setting {LWDataManager.Settings.GetString("Line2Language")}");
				Console.WriteLine($"Search Language Setting {LWDataManager.Settings.GetString("SearchLanguage")}");

				// Every lookup in this method passes true for this flag.
				bool serverSynchronized = true;
				// Retrieve the current language settings.
				//
				Language newLine1Language = LWDataManager.LanguageManager.CultureBoss.GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("Line1Language"), serverSynchronized);
				Language newLine2Language = LWDataManager.LanguageManager.CultureBoss.GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("Line2Language"), serverSynchronized);
				Language searchLanguage = LWDataManager.LanguageManager.CultureBoss.GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("SearchLanguage"), serverSynchronized);

				// Update any values that have changed.
				//
				if (changes.TryGetString("Line1Language", "en-US", out string line1String))
				{
					newLine1Language = LWDataManager.LanguageManager.CultureBoss.GetLanguageFromISOLanguageName(line1String, serverSynchronized);
				}
				
				if (changes.TryGetString("Line2Language", "en-US", out string line2String))
				{
					newLine2Language = LWDataManager.LanguageManager.CultureBoss.GetLanguageFromISOLanguageName(line2String, serverSynchronized);
				}
				
				if (changes.TryGetString("SearchLanguage", "en-US", out string searchString))
				{
					searchLanguage = LWDataManager.LanguageManager.CultureBoss.GetLanguageFromISOLanguageName(searchString, serverSynchronized);
				}
								
				// Failsafe: if only line 2 is set, move it to line 1
				if(newLine1Language == null && newLine2Language != null)
                {
					newLine1Language = newLine2Language;
					newLine2Language = null;
                }

				// Failsafe: the search language should never be null
				
				if(searchLanguage == null)
                {	
					if(newLine1Language == null)
                    {
						searchLanguage = LWDataManager.LanguageManager.CultureBoss.CurrentLanguage;
                    }
					else
                    {
						searchLanguage = newLine1Language;
                    }
				}


				// Notify if any value has changed.
				//
				if (newLine1Language != LWDataManager.LanguageManager.CultureBoss.Line1Language ||
					newLine2Language != LWDataManager.LanguageManager.CultureBoss.Line2Language ||
					searchLanguage != LWDataManager.LanguageManager.CultureBoss.SearchLanguage)
				{
					// All three are assigned before UpdateLanguage runs once, so the update sees a
					// consistent set. Unchanged values skip both the assignment and the update.
					LWDataManager.LanguageManager.CultureBoss.Line1Language = newLine1Language;
					LWDataManager.LanguageManager.CultureBoss.Line2Language = newLine2Language;
					LWDataManager.LanguageManager.CultureBoss.SearchLanguage = searchLanguage;
					LWDataManager.LanguageManager.UpdateLanguage();								
				}
			}
			catch(Exception ex)
            {
				// Logs and rethrows with the original stack trace.
				Console.WriteLine($"Error setting search language {ex}");
				throw;
            }
			

		}

		/// <summary>
		/// The virtual window always receives the new method. The current window is updated only
		/// when it exists and is in run-time mode, so design-time windows keep their input type.
		/// </summary>
		private void TryUpdateInputMethod(InputMethodType newInputMethod)
		{
			_inputManager.SetVirtualWindowInputMethod(newInputMethod);

			var currentWindow = _appMngr.AppUI.CurrentWindow;

			if (currentWindow == null || currentWindow.Mode != ApplicationMode.RunTimeMode)
			{
				return;
			}

			if (currentWindow.InputType != newInputMethod)
			{
				// Setting the input type will also reload and reset the input method
				currentWindow.InputType = newInputMethod;
			}
			else
			{
				// The input type is the same, so reload and reset it
				currentWindow.ReloadInputMethod();
				currentWindow.ResetInputMethod();
			}
		}

		private void ReloadInputMethodSettings()
		{
			_inputManager.ReloadSettings();
		}

		/// <summary>
		/// Returns true when at least one of the given keys is present. Passing no keys returns
		/// false.
		/// </summary>
		private static bool ContainsAnyKey(System.Collections.Generic.IDictionary<string, string> changes, params string[] keys)
		{
			return keys.Any(changes.ContainsKey);
		}

		/// <summary>
		/// Prefixes the key with the current OS name, as in the example in Handle.
		/// </summary>
		private string GetOSSettingKey(string settingKey)
		{
			return $"{BRITEZAPlatformIntegration.Service.CurrentOS.ToString()}{settingKey}";
		}
	}
}
