/*
 * Plays the front end's host for the text measurement, translation, message box, audio recording
 * and text-to-speech services. Each service gets a dictionary of named host callbacks, each taking
 * one argument and returning a task. The tests check what is cached and what is asked again, how a
 * host answer maps to a .NET result, and that a failing or empty host answer reaches the caller
 * instead of being lost.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Tts;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Electron.Services;
using PelteMex.Rubicon.Rubicon;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconElectron
{
	// The services as the front end's host drives them: each callback is played by the test.
	public class FrontEndServiceTests
	{
		/// <summary>
		/// Wraps a synchronous answer in the Func&lt;object, Task&lt;object&gt;&gt; shape the
		/// services look up by name. The answer runs on the calling thread and its result comes
		/// back as an already completed task.
		/// </summary>
		private static Func<object, Task<object>> Callback(Func<object, object> answer) => arg => Task.FromResult(answer(arg));

		[Fact]
		public void TextIsMeasuredOnceByTheHostAndSplitWhereTheHostSays()
		{
			var asked = new List<TextMeasureRequest>();
			var service = new TextMeasurementService(new Dictionary<string, object>
			{
				["MeasureText"] = Callback(arg =>
				{
					asked.Add((TextMeasureRequest) arg);
					// Width is 7 per character, so "hello" measures 5 × 7 = 35; height is always
					// 12.
					return new Dictionary<string, object> { ["width"] = 7.0 * ((TextMeasureRequest) arg).Text.Length, ["height"] = 12.0 };
				}),
				["SplitAt"] = Callback(arg => (int) (((TextSplitRequest) arg).MaxWidth / 7)),
				["SplitAtExact"] = (Func<object, Task<object>>) (arg => Task.FromException<object>(new InvalidOperationException("host failed"))),
			}, new JsValueConverter(null));
			var font = new AtomFont("Arial", 10, default);

			Assert.Equal(35f, service.MeasureText(new TextMeasureRequest("hello", font)).Width);
			Assert.Equal(12f, service.MeasureText(new TextMeasureRequest("hello", font)).Height);
			// The second MeasureText with the same text and font was served without calling the
			// host, so only one request was recorded.
			Assert.Single(asked);
			// The host splits at MaxWidth / 7, so 21 / 7 gives 3.
			Assert.Equal(3, service.SplitAt(new TextSplitRequest("hello", font, 21)));
			// a host callback that fails reaches the caller
			var error = Assert.Throws<AggregateException>(() => service.SplitAtExact(new TextSplitRequest("hello", font, 21)));
			// The host's fault arrives wrapped in an AggregateException, as from blocking on the
			// callback's task, and keeps the host's message.
			Assert.Equal("host failed", error.InnerException.Message);
		}

		[Fact]
		public void TranslationsComeFromTheHostAndFallBackToTheDefault()
		{
			var asked = 0;
			var service = new TranslationService(new Dictionary<string, object>
			{
				["Translate"] = Callback(arg => { asked++; return ((Common.NetStandard.RubiconInterface.TranslatableString) arg).Key == "ok" ? "D'accord" : null; }),
				["GetCultureName"] = Callback(arg => "fr-FR"),
			});

			Assert.Equal("D'accord", service.Translate("ok"));
			// The repeated "ok" comes from the service's cache, so the host is not asked again.
			Assert.Equal("D'accord", service.Translate("ok"));
			// The host answers null for the "label" key, so the service falls back to the
			// TranslatableString's default text. This still counts as a host call, which gives 2
			// calls after three translations.
			Assert.Equal("Label", service.Translate(new Common.NetStandard.RubiconInterface.TranslatableString("label", "Label")));
			Assert.Equal(2, asked);
			// ResetCache drops the cached answers, so "ok" goes back to the host and the count
			// rises to 3.
			service.ResetCache();
			service.Translate("ok");
			Assert.Equal(3, asked);
			// The culture comes from the host's culture name "fr-FR", not from the test thread's
			// culture.
			Assert.Equal("fr-FR", service.GetCultureInfo().Name);
		}

		[Fact]
		public void AMessageBoxAnswerIsReadByNameAndAnUnknownOneByTheButtons()
		{
			var answer = "Yes";
			var service = new MessageBoxService(new Dictionary<string, object> { ["Show"] = Callback(arg => answer) });

			// An answer that names a DialogReturn value maps to it directly.
			Assert.Equal(global::PelteMex.Interfaces.DialogReturn.Yes, service.Show("Save?", "Board", AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBoxButtons.YesNo));
			answer = "closed";
			// "closed" names no result, so the answer falls back by the buttons shown: No for
			// YesNo.
			Assert.Equal(global::PelteMex.Interfaces.DialogReturn.No, service.Show("Save?", "Board", AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBoxButtons.YesNo));
			// With no buttons argument, the same unknown answer gives Cancel.
			Assert.Equal(global::PelteMex.Interfaces.DialogReturn.Cancel, service.Show("Save?"));
		}

		[Fact]
		public async Task ARecordingStartThatTheHostAnswersWithNothingFailsInsteadOfHanging()
		{
			var service = new AudioRecordingService(new Dictionary<string, object>
			{
				["StartAudioRecording"] = Callback(arg => null),
				["EndAudioRecording"] = Callback(arg => new byte[44]),
			}, new JsValueConverter(null));

			// The start runs on a pool thread, so a start that blocks forever cannot hold the test
			// itself.
			var start = Task.Run(() => service.StartAudioRecording());
			// The race against a 10-second delay tells a hang apart from a failure.
			Assert.True(await Task.WhenAny(start, Task.Delay(10000)) == start, "the call never returned");
			// A null answer from the host faults the start with an AggregateException.
			await Assert.ThrowsAsync<AggregateException>(() => start);
		}

		[Fact]
		public async Task ATextIsSpokenWithTheChosenVoice()
		{
			// Each run gets its own voice data folder, deleted in finally.
			var dataPath = Path.Combine(Path.GetTempPath(), "tts-" + Guid.NewGuid().ToString("N"));
			var service = new TextToSpeechService(new Dictionary<string, object> { ["VoiceDataPath"] = dataPath }, null);
			try
			{
				// The service must be initialized before DefaultVoice or Speak are used.
				await service.InitializeTtsService();
				// before any speech language is set, the default voice is the app's language's: a loaded lexicon's (en-US), else the UI culture's
				CultureInfo.CurrentUICulture = new CultureInfo("en-US");
				var voice = service.DefaultVoice;
				Assert.Equal("Ava", voice.DisplayName);
				service.TextToSpeechVoice = voice.VoiceKey;
				var events = new List<ReadTextTrigger>();
				// RunContinuationsAsynchronously keeps the awaiting test from resuming inside the
				// speech event callback.
				var end = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
				service.Speak("hello world", (text, e, tag) =>
				{
					events.Add(e.Trigger);
					if (e.Trigger == ReadTextTrigger.End) end.TrySetResult(true);
				});
				// Speech is asynchronous; the End event completes the source, bounded by 30
				// seconds.
				Assert.True(await Task.WhenAny(end.Task, Task.Delay(30000)) == end.Task, "no End event");
				Assert.Equal(ReadTextTrigger.Start, events.First());
				Assert.Contains(ReadTextTrigger.Word, events);
				// Speaking leaves exactly one file in the data path's audio folder, larger than 44
				// bytes.
				Assert.True(new FileInfo(Directory.GetFiles(Path.Combine(dataPath, "audio")).Single()).Length > 44);
			}
			finally
			{
				// Speech is halted before its data folder is deleted.
				service.Halt();
				Directory.Delete(dataPath, true);
			}
		}
	}
}
