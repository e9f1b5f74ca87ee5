/*
 * Checks speech playback and voice management against the text-to-speech interfaces. The
 * SpeechService fake records what it is asked to speak and keeps the latest utterance's callback,
 * so a test can play the engine by calling Report in the order a real engine would. The voice test
 * instead runs the app's TextToSpeechService over a temporary voice data folder. It swaps the
 * process-wide event builder for a locking recorder so install progress can be awaited, and
 * restores the builder and removes the folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Threading.Tasks;
using Briteza.Tts;
using PelteMex.Core;
using PelteMex.Rubicon.Electron.Services;
using PelteMex.Rubicon.Media;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.TTS;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconMedia
{
	// The host's speech service as the sound items see it: it keeps what it was asked to speak
	// and the delegate that each utterance reports back through; the test plays the engine.
	public class SpeechService : ITextToSpeechService
	{
		public readonly List<string> Spoken = new List<string>();
		public readonly List<string> Calls = new List<string>();
		/// <summary>
		/// Each Speak or SpeakAudioCue call replaces Current, so Report reaches the latest
		/// utterance and needs one to have been started.
		/// </summary>
		public SpeechDelegate Current;

		public void Speak(string text, SpeechDelegate speechDelegate) { Spoken.Add(text); Current = speechDelegate; }
		public void SpeakAudioCue(string text, SpeechDelegate speechDelegate) { Spoken.Add("cue:" + text); Current = speechDelegate; }
		public void Halt() => Calls.Add("halt");
		public void Pause() => Calls.Add("pause");
		public void Resume() => Calls.Add("resume");

		/// <summary>
		/// Only the event is passed on; the sender and the third argument are null.
		/// </summary>
		public void Report(ReadTextEvent e) => Current(null, e, null);

		public Task InitializeTtsService() => Task.CompletedTask;
		public bool AllowLicensedVoices { get; set; }
		public string SpeakingLanguage { get; set; }
		public RubiconVoiceInfo DefaultVoice { get; set; }
		public string AudioCueVoice { get; set; }
		public int AudioCueRate { get; set; }
		public int AudioCueVolume { get; set; }
		public string TextToSpeechVoice { get; set; }
		public int TextToSpeechRate { get; set; }
		public int TextToSpeechVolume { get; set; }
		public bool CanInstallVoice() => true;
		public IReadOnlyList<string> LicensedEngineUids { get; set; } = new List<string>();
		public bool PreviewVoice(string speakingText, string voiceKey, int rate, int volume) { Spoken.Add("preview:" + voiceKey); return true; }
		public void HaltPreview() => Calls.Add("haltPreview");
		public RubiconVoiceInfo GetVoiceFromKey(string voiceKey) => Voices.Find(v => v.VoiceKey == voiceKey);
		public List<RubiconVoiceInfo> Voices = new List<RubiconVoiceInfo>();
		public List<RubiconVoiceInfo> GetVoiceList() => Voices;
		public Task<RubiconVoiceInfo> InstallVoice(RubiconVoiceInfo installVoice, string voiceDataLocation, TtsOperationProgressCallback progressCallback)
		{
			// Reports one finished progress before returning, then adds the voice so
			// GetVoiceFromKey and GetVoiceList find it.
			progressCallback(new TtsOperationProgress { Progress = 1, Complete = true, VoiceInfo = installVoice });
			Voices.Add(installVoice);
			return Task.FromResult(installVoice);
		}
		/// <summary>
		/// True only when at least one voice with that key was removed.
		/// </summary>
		public Task<bool> RemoveVoice(string voiceKey) => Task.FromResult(Voices.RemoveAll(v => v.VoiceKey == voiceKey) > 0);
		public void SuspendService() => Calls.Add("suspend");
		public void ResumeService() => Calls.Add("resume service");
	}

	public class MediaTests
	{
		[Fact]
		public void SpokenPromptReleasesItsHighlightBookmarksAsTheWordsAreReachedAndEndsTheItem()
		{
			var speech = new SpeechService();
			var events = new List<string>();
			var finished = 0;
			// The callback logs each highlight event as type:mark, so the order of start, marks
			// and end is checked in one list.
			var bookmarks = new TTSBookmarkInfo(TTSHighlightType.HighlightWord, TTSRangeHighlightType.FillColor, Color.Yellow,
				TTSRangeHighlightType.FillColor, Color.Empty, (type, mark, info) => events.Add(type + ":" + mark));
			// A bookmark sits before each word, so mark n comes before the nth word.
			var pb = new MyPromptBuilder();
			pb.AppendBookmark("highlight#0");
			pb.AppendText("Hello , ");
			pb.AppendBookmark("highlight#1");
			pb.AppendText("big ");
			pb.AppendBookmark("highlight#2");
			pb.AppendText("world");
			// The last argument is the completion callback; counting it shows it runs exactly
			// once.
			var item = new TTSSoundItem(pb, false, speech, bookmarks, () => finished++);

			// PlayNow hands the text to the service's Speak, which stores the callback that Report
			// drives below.
			item.PlayNow();
			speech.Report(ReadTextEvent.Start);
			// Word offsets are into the spoken "Hello, big world": 0 with length 5 is "Hello" and
			// 11 with length 5 is "world". "big" at 7 gets no word event, yet its mark still
			// appears in order by the end.
			speech.Report(ReadTextEvent.WordEvent(0, 5));
			speech.Report(ReadTextEvent.WordEvent(11, 5));
			// After the word events but before End, the item is still running.
			Assert.False(item.IsItemCompleted);
			speech.Report(ReadTextEvent.End);

			// The space that the builder put before the comma is gone from the spoken text.
			Assert.Equal(new[] { "Hello, big world" }, speech.Spoken);
			Assert.Equal(new[] { "Start:", "Mark:highlight#0", "Mark:highlight#1", "Mark:highlight#2", "End:" }, events);
			Assert.True(item.IsItemCompleted);
			Assert.Equal(1, finished);
		}

		// The front end's events, as the host's event factory hands them out: each keeps what it was
		// raised with.
		private class Events : IRubiconEventFactory
		{
			public readonly List<object> Raised = new List<object>();
			public IRubiconEvent<TEvent> Create<TEvent>() where TEvent : class => new Event<TEvent>(Raised);
			private class Event<TEvent> : IRubiconEvent<TEvent>
			{
				private readonly List<object> _raised;
				public Event(List<object> raised) { _raised = raised; }
				/// <summary>
				/// RaiseAsync may be called from other threads while the test polls the list, so
				/// adds are locked here and the waiting reader locks too.
				/// </summary>
				public Task RaiseAsync(TEvent param) { lock (_raised) _raised.Add(param); return Task.CompletedTask; }
				public void RaiseSync(TEvent param) => RaiseAsync(param);
			}
		}

		private static void WaitFor(Func<bool> condition)
		{
			// Polls every 20 ms for up to 30 seconds; the assertion fails the test once the
			// deadline passes with the condition still false.
			var until = DateTime.UtcNow.AddSeconds(30);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < until, "timed out");
				Thread.Sleep(20);
			}
		}

		// The voice settings over the app's speech service, the speech library and the espeak stand-in.
		[Fact]
		public async Task VoicesAreListedPreviewedInstalledWithProgressAndRemoved()
		{
			// The event builder is global, so the previous one is kept and restored in finally.
			var previous = RubiconEventBuilder.Instance;
			var events = new Events();
			RubiconEventBuilder.SetInstance(events);
			// A GUID-named folder keeps runs apart; it is deleted at the end.
			var dataPath = Path.Combine(Path.GetTempPath(), "tts-" + Guid.NewGuid().ToString("N"));
			var service = new TextToSpeechService(new Dictionary<string, object> { ["VoiceDataPath"] = dataPath }, null);
			try
			{
				await service.InitializeTtsService();
				var tts = new TextToSpeechInterface(service);
				var daniel = tts.GetVoiceList().Single(v => v.DisplayName == "Daniel");
				// The built-in voice cannot be uninstalled, so removing it at the end returns
				// false.
				Assert.False(daniel.CanUninstall);

				// The key is upper-cased, and the preview still succeeds, so the key lookup
				// ignores case. The wait below expects exactly one file under the audio folder of
				// the data path.
				Assert.True(tts.PreviewVoice("Hello", daniel.VoiceKey.ToUpperInvariant(), 0, 80));
				WaitFor(() => Directory.Exists(Path.Combine(dataPath, "audio")) && Directory.GetFiles(Path.Combine(dataPath, "audio")).Length == 1);
				Assert.True(tts.HaltPreview());

				var zip = Path.Combine(dataPath, "serena.zip");
				// Builds a voice package with a data file whose text gives gender and age, and an
				// empty header file, both inside a serena folder.
				using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
				{
					using (var writer = new StreamWriter(archive.CreateEntry("serena/eng_serena_embedded-pro_2-0-1.dat").Open()))
						writer.Write("Gender=Female\nAge=Adult\n");
					archive.CreateEntry("serena/ve_pipeline_eng_serena_22_embedded-pro_2-0-1.hdr");
				}
				// InstallVoice is not awaited; progress comes back through the recorded events, so
				// the test waits until one reports Complete.
				tts.InstallVoice(new RubiconVoiceInfo("", "Serena", "en-GB", "Adult", "Female", true), zip);
				WaitFor(() => { lock (events.Raised) return events.Raised.Cast<TtsOperationProgress>().Any(p => p.Complete); });

				// The last progress raised carries the installed voice; its key finds Serena in
				// en-GB, marked CanUninstall.
				var done = events.Raised.Cast<TtsOperationProgress>().Last();
				Assert.False(done.Error);
				var serena = tts.GetVoice(done.VoiceInfo.VoiceKey);
				Assert.Equal(("Serena", "en-GB", true), (serena.DisplayName, serena.LanguageCode, serena.CanUninstall));
				Assert.True(await tts.RemoveVoice(serena));
				Assert.DoesNotContain(tts.GetVoiceList(), v => v.DisplayName == "Serena");
				Assert.False(await tts.RemoveVoice(daniel));
			}
			finally
			{
				// The service is suspended before its folder is removed, then the earlier event
				// builder is put back.
				service.SuspendService();
				RubiconEventBuilder.SetInstance(previous);
				Directory.Delete(dataPath, true);
			}
		}
	}
}
