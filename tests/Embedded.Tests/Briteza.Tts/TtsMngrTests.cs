/*
 * Exercises the speech manager with one engine registered. The engine's voices load from the test
 * output folder, and its audio goes to WAV files under a per-test temp data folder. Speak starts
 * speaking with a callback that collects the raised events and completes on the End trigger,
 * failing after 30 seconds. It measures audio as the size of the one new WAV file minus its
 * header. The tests cover listing and matching voices, word events and speaking rate, halting
 * mid-text, installing and uninstalling a voice from a zip, refusals and blank text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;
using Briteza.Tts.Nuance;
using EspeakSpeechEngine;
using Rubicon.Tts;
using Xunit;

namespace Embedded.Tests.BritezaTts
{
	// The speech manager with the app's engine over the espeak stand-in; its voices ship in
	// the test output's Nuance/engine folder.
	public class TtsMngrTests : IDisposable
	{
		/// <summary>
		/// The folder is unique per test because xUnit builds a new instance for each test, so
		/// Dispose can delete it whole.
		/// </summary>
		private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "tts-" + Guid.NewGuid().ToString("N"));
		private readonly TtsMngr _mngr = new TtsMngr();
		private readonly AppNuanceEngine _engine;

		public TtsMngrTests()
		{
			_engine = new AppNuanceEngine(new DebugLogger(), new NuanceVoicePathProvider(AppContext.BaseDirectory, _dataPath),
				new NullAudioOutputDeviceCollection(), new WavFileAudioStreamerFactory(Path.Combine(_dataPath, "audio")),
				new AppTtsThreadFactory(), new EspeakNativeMethods());
			// Registering the engine here makes its voices available to every lookup below through
			// _mngr.
			_mngr.RegisterEngine(_engine);
		}

		public void Dispose()
		{
			_engine.Dispose();
			Directory.Delete(_dataPath, true);
		}

		private async Task<TtsVoiceInfo> Voice(string name) =>
			(await _mngr.GetVoicesAsync(CancellationToken.None)).Single(v => v.DisplayName == name);

		// Speaks the text and returns the events it raised and the size of the audio written.
		private async Task<(List<ReadTextEvent> events, long audio)> Speak(ITtsVoice voice, string text, Action<ITtsVoice, ReadTextEvent> onEvent = null)
		{
			var events = new List<ReadTextEvent>();
			var end = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			// Files present before speaking are recorded so the single new WAV can be told apart.
			// The audio folder does not exist before the first speech.
			var before = Directory.Exists(Path.Combine(_dataPath, "audio")) ? Directory.GetFiles(Path.Combine(_dataPath, "audio")) : new string[0];
			voice.Speak(new SpeakableText(text, voice.Info.Language), null, (spoken, e, tag) =>
			{
				// The tag passed to Speak must come back unchanged with every event.
				Assert.Equal("tag", tag);
				events.Add(ReadTextEvent.Factory(e));
				onEvent?.Invoke(voice, e);
				if (e.Trigger == ReadTextTrigger.End)
				{
					end.TrySetResult(true);
				}
			}, "tag");
			// The 30-second delay keeps a voice that never raises End from hanging the test.
			Assert.True(await Task.WhenAny(end.Task, Task.Delay(30000)) == end.Task, "no End event");
			// Single fails if the speech wrote no file or more than one.
			var wav = Directory.GetFiles(Path.Combine(_dataPath, "audio")).Except(before).Single();
			// The 44 bytes of a standard WAV header are subtracted, leaving the size of the sample
			// data.
			return (events, new FileInfo(wav).Length - 44);
		}

		[Fact]
		public async Task ListsTheVoicesAndMatchesTheBestOneForACulture()
		{
			var voices = await _mngr.GetVoicesAsync(CancellationToken.None);
			// The names are sorted, so the check does not depend on the order in which the engine
			// lists voices.
			Assert.Equal(new[] { "Alva", "Ava", "Daniel" }, voices.Select(v => v.DisplayName).OrderBy(n => n));
			var daniel = voices.Single(v => v.DisplayName == "Daniel");
			Assert.Equal(("en-GB", VoiceGender.Male, VoiceAge.Adult, VoiceQuality.High), (daniel.Language, daniel.Gender, daniel.Age, daniel.Quality));

			// culture is matched before gender, and gender before the name
			var request = new TtsVoiceInfo { Language = "en-GB", Gender = VoiceGender.Female, EngineUid = NuanceEngine.NuanceUid };
			// The request is en-GB and female. Daniel is en-GB but male, and matching the culture
			// outweighs any female voice of another culture.
			Assert.Equal("Daniel", _mngr.FindBestMatchingVoice(request, voices).DisplayName);
			request.Language = "en-AU";
			// No listed voice is en-AU. With the second argument true, a fallback is allowed and
			// Ava is returned; with false, the result is null.
			Assert.Equal("Ava", (await _mngr.GetVoiceAsync(request, true, CancellationToken.None)).DisplayName);
			Assert.Null(await _mngr.GetVoiceAsync(request, false, CancellationToken.None));
			// A TtsVoiceInfo rebuilt from Daniel's string form must resolve back to an equal
			// voice.
			Assert.Equal(daniel, await _mngr.GetVoiceAsync(new TtsVoiceInfo(daniel.ToString()), false, CancellationToken.None));
		}

		[Fact]
		public async Task ARequestWithoutALanguageIsMatchedByItsOtherTraits()
		{
			var request = new TtsVoiceInfo { Gender = VoiceGender.Male, EngineUid = NuanceEngine.NuanceUid };
			// With no language in the request, the male gender is what selects Daniel.
			Assert.Equal("Daniel", (await _mngr.GetVoiceAsync(request, true, CancellationToken.None)).DisplayName);
		}

		[Fact]
		public async Task SpeaksTheWordsInOrderAndFasterAtAHigherRate()
		{
			using var voice = _mngr.FactoryVoice(await Voice("Ava"));
			var (events, audio) = await Speak(voice, "hello brave new world");
			Assert.Equal(new[] { ReadTextTrigger.Start, ReadTextTrigger.Word, ReadTextTrigger.Word, ReadTextTrigger.Word, ReadTextTrigger.Word, ReadTextTrigger.End },
				events.Select(e => e.Trigger));
			// Offsets and lengths index the spoken text: hello at 0 (length 5), brave at 6 (5),
			// new at 12 (3), world at 16 (5).
			Assert.Equal(new[] { (0, 5), (6, 5), (12, 3), (16, 5) }, events.Where(e => e.Trigger == ReadTextTrigger.Word).Select(e => (e.TextOffset, e.TextLength)));
			Assert.True(audio > 22050, $"{audio} bytes of audio");
			Assert.False(voice.IsSpeaking);

			// At rate 1, the same text must produce less than 60% of the first reading's audio.
			voice.Rate = 1;
			var (_, fasterAudio) = await Speak(voice, "hello brave new world");
			Assert.True(fasterAudio < audio * 0.6, $"{fasterAudio} bytes against {audio}");
		}

		[Fact]
		public async Task HaltEndsALongTextEarly()
		{
			using var voice = _mngr.FactoryVoice(await Voice("Daniel"));
			var text = string.Concat(Enumerable.Repeat("this sentence is read again and again. ", 20));
			var (events, audio) = await Speak(voice, text, (v, e) =>
			{
				// Offset 5 is the second word, sentence, just after "this ", so Halt is called
				// while speaking the first repeat.
				if (e.Trigger == ReadTextTrigger.Word && e.TextOffset == 5)
				{
					Assert.True(v.Halt());
				}
			});
			Assert.Equal(ReadTextTrigger.End, events.Last().Trigger);
			// At least two words are reported, and at most 20 of the text's 140 words (20 repeats
			// of 7 words).
			Assert.InRange(events.Count(e => e.Trigger == ReadTextTrigger.Word), 2, 20);
			Assert.InRange(audio, 1, 44100 * 3);
		}

		/// <summary>
		/// Records every progress report in order and the completion result. Completed stays null
		/// until the operation completes.
		/// </summary>
		private class Progress : ITtsOperationProgressCallback<bool>
		{
			public List<(long, long)> Changes = new List<(long, long)>();
			public (bool, Exception, bool)? Completed;
			public float ProgressFrequencyRatio => 0.1f;
			public void OnProgressChanged(long unitsReceived, long totalUnits) => Changes.Add((unitsReceived, totalUnits));
			public void OnOperationCompleted(bool wasCancelled, Exception error, bool returnObject) => Completed = (wasCancelled, error, returnObject);
		}

		[Fact]
		public async Task InstallsAVoiceFromAZipAndUninstallsIt()
		{
			var zip = Path.Combine(_dataPath, "serena.zip");
			Directory.CreateDirectory(_dataPath);
			using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
			{
				using (var writer = new StreamWriter(archive.CreateEntry("serena/eng_serena_embedded-pro_2-0-1.dat").Open()))
				{
					// This .dat content is 24 bytes: "Gender=Female\n" is 14 and "Age=Adult\n" is
					// 10. The .hdr entry below is left empty.
					writer.Write("Gender=Female\nAge=Adult\n");
				}
				archive.CreateEntry("serena/ve_pipeline_eng_serena_22_embedded-pro_2-0-1.hdr");
			}
			var installed = new List<TtsVoiceInfo>();
			var uninstalled = new List<TtsVoiceInfo>();
			_mngr.VoiceInstalled += (s, v) => installed.Add(v);
			_mngr.VoiceUninstalled += (s, v) => uninstalled.Add(v);
			var progress = new Progress();

			var serena = await _mngr.InstallVoiceAsync(NuanceEngine.NuanceUid, zip, new TtsZipFileService(), progress, CancellationToken.None);
			// The expected version 2.0.1 corresponds to the 2-0-1 in the entry names.
			Assert.Equal(("Serena", "en-GB", "2.0.1"), (serena.DisplayName, serena.Language, serena.Version));
			Assert.Equal(new[] { serena }, installed);
			// Progress ends at 24 of 24, the total of the 24-byte .dat and the empty .hdr.
			Assert.Equal((24L, 24L), progress.Changes.Last());
			Assert.Equal((false, (Exception) null, true), progress.Completed);

			// the installed voice speaks
			using (var voice = _mngr.FactoryVoice(serena))
			{
				Assert.Equal(3, (await Speak(voice, "good morning everyone")).events.Count(e => e.Trigger == ReadTextTrigger.Word));
			}

			Assert.True(_mngr.CanUninstallVoice(serena));
			Assert.True(await _mngr.UninstallVoiceAsync(serena));
			Assert.Equal(new[] { serena }, uninstalled);
			Assert.DoesNotContain(await _mngr.GetVoicesAsync(CancellationToken.None), v => v.DisplayName == "Serena");
			// Uninstalling removes only this voice's own folder and keeps the shared voices
			// folder.
			Assert.False(Directory.Exists(Path.Combine(_dataPath, "Nuance", "voices", "serena")));
			Assert.True(Directory.Exists(Path.Combine(_dataPath, "Nuance", "voices")));
		}

		[Fact]
		public async Task RefusesAnUnknownVoiceAndUninstallingAReadOnlyVoice()
		{
			var unknown = new TtsVoiceInfo { EngineUid = NuanceEngine.NuanceUid, DisplayName = "Nobody", Language = "en-US" };
			var error = Assert.Throws<NuanceTtsException>(() => _mngr.FactoryVoice(unknown));
			Assert.Equal("NUAN_E_TTS_VOICENOTFOUND", error.Error);
			// An engine uid that no registered engine owns gives null instead of an exception.
			Assert.Null(_mngr.FactoryVoice(new TtsVoiceInfo { EngineUid = "other", DisplayName = "Ava" }));

			var daniel = await Voice("Daniel");
			var uninstalled = false;
			_mngr.VoiceUninstalled += (s, v) => uninstalled = true;
			Assert.False(_mngr.CanUninstallVoice(daniel));
			Assert.False(await _mngr.UninstallVoiceAsync(daniel));
			Assert.False(uninstalled);
			// Daniel's Tag holds its file paths, and each must still exist after the refused
			// uninstall.
			Assert.All((string[]) daniel.Tag, path => Assert.True(File.Exists(path)));

			// a zip that cannot be read reports the error and installs nothing
			var installed = false;
			_mngr.VoiceInstalled += (s, v) => installed = true;
			var progress = new Progress();
			// The failed install both throws and reports the same exception type through
			// OnOperationCompleted, with a false result.
			await Assert.ThrowsAsync<FileNotFoundException>(() => _mngr.InstallVoiceAsync(NuanceEngine.NuanceUid, Path.Combine(_dataPath, "none.zip"), new TtsZipFileService(), progress, CancellationToken.None));
			Assert.IsType<FileNotFoundException>(progress.Completed.Value.Item2);
			Assert.False(progress.Completed.Value.Item3);
			Assert.False(installed);
		}

		[Fact]
		public async Task BlankTextGivesStartAndEndWithoutAudio()
		{
			using var voice = _mngr.FactoryVoice(await Voice("Alva"));
			var events = new List<ReadTextTrigger>();
			voice.Speak(new SpeakableText("  ", "sv"), null, (text, e, tag) => events.Add(e.Trigger), null);
			// There is no End task to await here, so a fixed 200 ms wait gives the events time to
			// arrive.
			await Task.Delay(200);
			Assert.Equal(new[] { ReadTextTrigger.Start, ReadTextTrigger.End }, events);
			// No audio folder at all means blank text never started a WAV file.
			Assert.False(Directory.Exists(Path.Combine(_dataPath, "audio")));
		}
	}
}
