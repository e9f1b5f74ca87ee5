/*
 * Keeps the list of voices that the TtsMngr reports once InitializeTtsService has registered the
 * engine, so that call must come before any voice can be found or spoken. Speaking looks up a
 * voice by key and falls back to the speaking language's best match. It then makes a new engine
 * voice and files it under a channel ("speech", "cue" or "preview"), halting whatever that channel
 * was still saying. Installing or removing a voice reloads the list. While suspended, nothing new
 * is spoken.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;
using EspeakSpeechEngine;
using PelteMex.LWData;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.TTS;
using Rubicon.Tts;

namespace PelteMex.Rubicon.Electron.Services
{
	/// <summary>
	/// Speech through the speech library: a TtsMngr holding the app's engine, whose voices are found
	/// under "VoiceEnginePath" (default: the program's folder) and "VoiceDataPath" (installed voices;
	/// default: the temp folder). Rates run from -10 to 10 and volumes from 0 to 100.
	/// </summary>
	internal class TextToSpeechService : ITextToSpeechService
	{
		private readonly TtsMngr _ttsMngr = new TtsMngr();
		private readonly string _voiceEnginePath;
		private readonly string _voiceDataPath;
		/// <summary>
		/// Replaced whole by LoadVoices rather than changed in place. GetVoiceList filters it again
		/// on every call.
		/// </summary>
		private List<RubiconVoiceInfo> _voices = new List<RubiconVoiceInfo>();
		/// <summary>
		/// Holds one voice per channel. A new utterance on a channel halts the one before it, while
		/// the other channels keep talking.
		/// </summary>
		private readonly Dictionary<string, ITtsVoice> _speakingVoices = new Dictionary<string, ITtsVoice>();
		private ITtsVoice _previewVoice;
		/// <summary>
		/// Set by SuspendService. While it is set, SpeakWith returns null without speaking.
		/// </summary>
		private bool _suspended;

		public TextToSpeechService(IDictionary<string, object> parameters, JsValueConverter valueConverter)
		{
			_voiceEnginePath = parameters.TryGetValue("VoiceEnginePath", out var enginePath) ? (string) enginePath : AppContext.BaseDirectory;
			// With no VoiceDataPath given, voice data goes to a "Rubicon" folder under the temp
			// folder, and the wav audio goes to its "audio" subfolder.
			_voiceDataPath = parameters.TryGetValue("VoiceDataPath", out var dataPath) ? (string) dataPath : Path.Combine(Path.GetTempPath(), "Rubicon");
		}

		public async Task InitializeTtsService()
		{
			_ttsMngr.RegisterEngine(new AppNuanceEngine(new DebugLogger(), new NuanceVoicePathProvider(_voiceEnginePath, _voiceDataPath),
				new NullAudioOutputDeviceCollection(), new WavFileAudioStreamerFactory(Path.Combine(_voiceDataPath, "audio")),
				new AppTtsThreadFactory(), new EspeakNativeMethods()));
			await LoadVoices();
		}

		private async Task LoadVoices()
		{
			var voices = await _ttsMngr.GetVoicesAsync(CancellationToken.None);
			// Each voice records whether the manager lets it be uninstalled, as read at load time.
			_voices = voices.Select(v => new RubiconVoiceInfo(v, _ttsMngr.CanUninstallVoice(v))).ToList();
		}

		public bool AllowLicensedVoices { get; set; }

		private string _speakingLanguage;

		/// <summary>
		/// Until the front end sets one, the app's current language: the lexicon's, else the UI culture's.
		/// </summary>
		public string SpeakingLanguage
		{
			get => _speakingLanguage ?? LWDataManager.LanguageManager?.Model?.CultureBoss?.CurrentLanguage?.ISOName ?? CultureInfo.CurrentUICulture.Name;
			set => _speakingLanguage = value;
		}

		public RubiconVoiceInfo DefaultVoice
		{
			get
			{
				// The match is chosen only among voices the licence filter lets through. The
				// result is null when none fits.
				var best = _ttsMngr.FindBestMatchingVoice(new TtsVoiceInfo { Language = SpeakingLanguage }, GetVoiceList().Select(v => v.InternalVoiceInfo));
				// The matching wrapper is found again by reference to its internal voice info in a
				// fresh list.
				return best == null ? null : GetVoiceList().First(v => v.InternalVoiceInfo == best);
			}
		}

		public string AudioCueVoice { get; set; }

		public int AudioCueRate { get; set; }

		public int AudioCueVolume { get; set; } = 100;

		public string TextToSpeechVoice { get; set; }

		public int TextToSpeechRate { get; set; }

		public int TextToSpeechVolume { get; set; } = 100;

		public void Speak(string text, SpeechDelegate speechDelegate) =>
			SpeakWith("speech", TextToSpeechVoice, TextToSpeechRate, TextToSpeechVolume, text, speechDelegate);

		public void SpeakAudioCue(string text, SpeechDelegate speechDelegate) =>
			SpeakWith("cue", AudioCueVoice, AudioCueRate, AudioCueVolume, text, speechDelegate);

		/// <summary>
		/// A voice key that is not found speaks with the default voice for the speaking language.
		/// </summary>
		private ITtsVoice SpeakWith(string channel, string voiceKey, int rate, int volume, string text, SpeechDelegate speechDelegate)
		{
			if (_suspended) return null;
			var voiceInfo = GetVoiceFromKey(voiceKey) ?? DefaultVoice;
			// This throws only when neither the key nor the speaking language yields a voice, for
			// example when no voices are loaded.
			if (voiceInfo == null) throw new InvalidOperationException("No voice to speak with");
			var voice = _ttsMngr.FactoryVoice(voiceInfo.InternalVoiceInfo);
			// The rate of -10..10 maps to -1..1 (5 gives 0.5), and the volume of 0..100 maps to
			// 0..1 (80 gives 0.8).
			voice.Rate = rate / 10f;
			voice.Volume = volume / 100f;
			lock (_speakingVoices)
			{
				if (_speakingVoices.TryGetValue(channel, out var previous)) previous.Halt();
				// The voice is filed before it starts speaking, so Halt can reach it at once.
				_speakingVoices[channel] = voice;
			}
			// The wrapper lets a null delegate through, as PreviewVoice passes one.
			voice.Speak(new SpeakableText(text, voiceInfo.LanguageCode), null, (spoken, e, tag) => speechDelegate?.Invoke(spoken, e, tag), null);
			return voice;
		}

		public void Halt()
		{
			lock (_speakingVoices)
			{
				foreach (var voice in _speakingVoices.Values) voice.Halt();
				// Clearing after halting means the next SpeakWith finds no earlier voice on any
				// channel.
				_speakingVoices.Clear();
			}
		}

		// The engine's voices cannot pause, so speech runs on to its end.
		public void Pause()
		{
		}

		public void Resume()
		{
		}

		public bool CanInstallVoice() => true;

		public IReadOnlyList<string> LicensedEngineUids { get; } = new List<string>();

		public bool PreviewVoice(string speakingText, string voiceKey, int rate, int volume)
		{
			HaltPreview();
			// The key is checked first because SpeakWith would otherwise fall back to the default
			// voice. The result is false for an unknown key, and also while suspended, since
			// SpeakWith then returns null.
			if (GetVoiceFromKey(voiceKey) == null) return false;
			// The preview is also filed under the "preview" channel, so Halt stops it too.
			_previewVoice = SpeakWith("preview", voiceKey, rate, volume, speakingText, null);
			return _previewVoice != null;
		}

		public void HaltPreview()
		{
			_previewVoice?.Halt();
			_previewVoice = null;
		}

		public RubiconVoiceInfo GetVoiceFromKey(string voiceKey) =>
			GetVoiceList().FirstOrDefault(v => string.Equals(v.VoiceKey, voiceKey, StringComparison.OrdinalIgnoreCase));

		public List<RubiconVoiceInfo> GetVoiceList() =>
			_voices.Where(v => AllowLicensedVoices || !LicensedEngineUids.Contains(v.EngineId)).ToList();

		public async Task<RubiconVoiceInfo> InstallVoice(RubiconVoiceInfo installVoice, string voiceDataLocation, TtsOperationProgressCallback progressCallback)
		{
			// An install request with no engine id goes to the Nuance engine.
			var engineUid = string.IsNullOrEmpty(installVoice.EngineId) ? Briteza.Tts.Nuance.NuanceEngine.NuanceUid : installVoice.EngineId;
			var installed = await _ttsMngr.InstallVoiceAsync(engineUid, voiceDataLocation, new TtsZipFileService(),
				new TtsOperationProgressCallbackHandler(installVoice, progressCallback), CancellationToken.None);
			await LoadVoices();
			// The voice is taken from the reloaded list so it carries the uninstall flag. It is
			// null when the manager returned nothing or no loaded voice is equivalent.
			var voice = installed == null ? null : _voices.FirstOrDefault(v => v.IsEquivalent(installed));
			// A final report goes out after every install that returns. It is flagged as an error
			// and carries the requested voice when no voice came out.
			progressCallback?.Invoke(new TtsOperationProgress { Progress = 1, Complete = true, Error = voice == null, VoiceInfo = voice ?? installVoice });
			return voice;
		}

		public async Task<bool> RemoveVoice(string voiceKey)
		{
			var voice = GetVoiceFromKey(voiceKey);
			// Returns false for an unknown key or a failed uninstall. The list is reloaded only on
			// success.
			if (voice == null || !await _ttsMngr.UninstallVoiceAsync(voice.InternalVoiceInfo)) return false;
			await LoadVoices();
			return true;
		}

		public void SuspendService()
		{
			_suspended = true;
			Halt();
			HaltPreview();
		}

		public void ResumeService()
		{
			_suspended = false;
		}
	}
}
