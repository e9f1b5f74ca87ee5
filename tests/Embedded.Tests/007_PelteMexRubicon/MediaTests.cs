using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Briteza.Tts;
using PelteMex.Core;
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
		public SpeechDelegate Current;

		public void Speak(string text, SpeechDelegate speechDelegate) { Spoken.Add(text); Current = speechDelegate; }
		public void SpeakAudioCue(string text, SpeechDelegate speechDelegate) { Spoken.Add("cue:" + text); Current = speechDelegate; }
		public void Halt() => Calls.Add("halt");
		public void Pause() => Calls.Add("pause");
		public void Resume() => Calls.Add("resume");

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
			progressCallback(new TtsOperationProgress { Progress = 1, Complete = true, VoiceInfo = installVoice });
			Voices.Add(installVoice);
			return Task.FromResult(installVoice);
		}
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
			var bookmarks = new TTSBookmarkInfo(TTSHighlightType.HighlightWord, TTSRangeHighlightType.FillColor, Color.Yellow,
				TTSRangeHighlightType.FillColor, Color.Empty, (type, mark, info) => events.Add(type + ":" + mark));
			var pb = new MyPromptBuilder();
			pb.AppendBookmark("highlight#0");
			pb.AppendText("Hello , ");
			pb.AppendBookmark("highlight#1");
			pb.AppendText("big ");
			pb.AppendBookmark("highlight#2");
			pb.AppendText("world");
			var item = new TTSSoundItem(pb, false, speech, bookmarks, () => finished++);

			item.PlayNow();
			speech.Report(ReadTextEvent.Start);
			speech.Report(ReadTextEvent.WordEvent(0, 5));
			speech.Report(ReadTextEvent.WordEvent(11, 5));
			Assert.False(item.IsItemCompleted);
			speech.Report(ReadTextEvent.End);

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
				public Task RaiseAsync(TEvent param) { _raised.Add(param); return Task.CompletedTask; }
				public void RaiseSync(TEvent param) => _raised.Add(param);
			}
		}

		[Fact]
		public async Task VoicesAreListedPreviewedInstalledWithProgressAndRemoved()
		{
			var events = new Events();
			RubiconEventBuilder.SetInstance(events);
			var speech = new SpeechService();
			var tts = new TextToSpeechInterface(speech);
			var anna = new RubiconVoiceInfo("e1", "Anna", "en-GB", "Adult", "Female", true);

			tts.InstallVoice(anna, "/voices/anna.zip");
			Assert.Equal("e1@@Anna@@en-GB@@Adult@@Female", Assert.Single(tts.GetVoiceList()).VoiceKey);
			Assert.True(tts.PreviewVoice("Hello", "E1@@anna@@en-GB@@Adult@@Female", 50, 80) && tts.HaltPreview());
			tts.SetSpeechLanguage("\"en-'GB`");
			var removed = await tts.RemoveVoice(anna);

			Assert.Same(anna, ((TtsOperationProgress)Assert.Single(events.Raised)).VoiceInfo);
			Assert.Equal(new[] { "preview:E1@@anna@@en-GB@@Adult@@Female" }, speech.Spoken);
			Assert.Equal("en-GB", speech.SpeakingLanguage);
			Assert.True(removed);
			Assert.Empty(tts.GetVoiceList());
		}
	}
}
