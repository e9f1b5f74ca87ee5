/*
 * This class acts as the media service manager, the audio playback service and the callback
 * factory for a real SoundManager. Playback requests therefore land in a list, and each test
 * finishes them by invoking their completion callbacks by hand. Speech goes to a SpeechService
 * whose Spoken and Calls lists the tests read, and whose Report raises speech events. xUnit builds
 * a new instance for each test, so every test starts with an empty queue and empty lists. Waits
 * poll because the queue timer starts items off the test thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Rubicon.Media;
using PelteMex.Rubicon.Rubicon;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconMedia
{
	// The sound queue as the engine drives it: the queue timer starts one item at a time, speech
	// goes to the host's speech service and sounds to its playback service, both played here.
	public class MediaSoundQueueTests : IMediaServiceManager, IAudioPlaybackService, IRubiconCallbackFactory
	{
		private readonly SpeechService _speech = new SpeechService();
		/// <summary>
		/// Requests are added from the queue's thread while the test thread reads them through
		/// Plays, so both sides lock this list.
		/// </summary>
		private readonly List<IAudioPlaybackRequest> _requests = new List<IAudioPlaybackRequest>();
		private readonly SoundManager _sounds;

		public MediaSoundQueueTests()
		{
			// Makes the callbacks that the sound manager puts into playback requests come from
			// Create below, so tests can call them directly.
			RubiconCallbackBuilder.SetInstance(this);
			// The queue's timer runs its ticks through the context current at construction.
			var previous = SynchronizationContext.Current;
			// A plain SynchronizationContext posts work to the thread pool, so the timer's ticks
			// need no message loop. The previous context is restored right after, which leaves the
			// test thread unchanged.
			SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
			_sounds = new SoundManager(this, this, null, _speech);
			SynchronizationContext.SetSynchronizationContext(previous);
		}

		public ISoundManager SoundManager => _sounds;
		/// <summary>
		/// BoardImportTests relies on this prefix when it strips the request URI back to a file
		/// path.
		/// </summary>
		public string BuildUri(string atomMediaFile) => "media://" + atomMediaFile;
		public void StartService() { }
		public Task Initialize() => Task.CompletedTask;
		public void SuspendService() { }
		public void ResumeService() { }

		public void ProcessAudioPlaybackRequest(IAudioPlaybackRequest request)
		{
			lock (_requests)
				_requests.Add(request);
		}

		private class HostCallback : IRubiconCallback
		{
			public Func<object, Task<object>> Callback { get; set; }
		}
		/// <summary>
		/// Only the Action&lt;T&gt; overload works. Its callback casts the argument to T, runs the
		/// action and returns a completed task holding null. Every other overload throws, so any
		/// path that needs one fails the test loudly.
		/// </summary>
		public IRubiconCallback Create<T>(Action<T> action) => new HostCallback { Callback = o => { action((T)o); return Task.FromResult<object>(null); } };
		public IRubiconCallback Create(Func<Task> action) => throw new NotSupportedException();
		public IRubiconCallback Create<TReturn>(Func<TReturn> action) => throw new NotSupportedException();
		public IRubiconCallback Create<TReturn>(Func<Task<TReturn>> action) => throw new NotSupportedException();
		public IRubiconCallback Create<T>(Func<T, Task> action) => throw new NotSupportedException();
		public IRubiconCallback Create<T, TReturn>(Func<T, TReturn> action) => throw new NotSupportedException();
		public IRubiconCallback Create<T, TReturn>(Func<T, Task<TReturn>> action) => throw new NotSupportedException();

		/// <summary>
		/// Polls every 20 ms and fails with "timed out" once five seconds pass without the
		/// condition holding.
		/// </summary>
		private static void WaitFor(Func<bool> condition)
		{
			var until = DateTime.UtcNow.AddSeconds(5);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < until, "timed out");
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Returns a snapshot copy taken under the lock, holding only the play-from-URI requests.
		/// </summary>
		internal PlayAudioFromUriRequest[] Plays()
		{
			lock (_requests)
				return _requests.OfType<PlayAudioFromUriRequest>().ToArray();
		}

		[Fact]
		public void SpeechCutsOffAPlayingCueDropsLaterCuesAndPlaysItsSoundsInOrder()
		{
			var finished = 0;
			// The cue starts speaking first, so the text queued after it has something to cut off.
			_sounds.SpeakAudioCue("menu");
			WaitFor(() => _speech.Spoken.Count == 1);

			// The inline sound tag splits the text into "hi ", the sound ding.wav and " there".
			// Starting it halts the playing cue, and the cue queued next is never spoken.
			_sounds.ProcessAndSpeakText(null, "hi {:sound=ding.wav} there", false, null, () => finished++);
			_sounds.SpeakAudioCue("dropped");

			WaitFor(() => _speech.Spoken.Count == 2);
			Assert.Equal(new[] { "cue:menu", "hi " }, _speech.Spoken);
			Assert.Contains("halt", _speech.Calls);
			// Ending the first speech part lets the queue move on to the sound.
			_speech.Report(ReadTextEvent.End);

			WaitFor(() => Plays().Length == 1);
			var play = Plays()[0];
			Assert.Equal("media://ding.wav", play.RequestUri);
			// Completing the playback with its own request id releases the queue to speak the
			// rest.
			play.PlaybackCompleteCallback.Callback(play.RequestId).Wait();

			WaitFor(() => _speech.Spoken.Count == 3);
			Assert.Equal(" there", _speech.Spoken[2]);
			// The finish callback fires only when the last part ends, not after each part.
			Assert.Equal(0, finished);
			_speech.Report(ReadTextEvent.End);
			Assert.Equal(1, finished);
		}

		[Fact]
		public void HaltEmptiesTheQueueAndAnsweredEveryWaitingCaller()
		{
			var finished = new List<string>();
			_sounds.ProcessAndSpeakText(null, "one", false, null, () => finished.Add("one"));
			// The second item is a queued sound that never starts before the halt.
			_sounds.PlaySound(null, "two.wav", true, () => finished.Add("two"));
			WaitFor(() => _speech.Spoken.Count == 1);
			_sounds.Pause();
			Assert.False(_sounds.IsPlaying());

			_sounds.Halt();

			// Halt answers both waiting callers in queue order, including the sound that never
			// played.
			Assert.Equal(new[] { "one", "two" }, finished);
			// The pause lets any timer tick run, so an empty Plays list proves the sound was never
			// started.
			Thread.Sleep(700);
			Assert.Empty(Plays());
			Assert.Equal(new[] { "pause", "halt" }, _speech.Calls);
		}

		[Fact]
		public void AnUnqueuedSoundAnswersItsCaller()
		{
			var finished = 0;
			// With the third argument false the request is issued at once, which is why Single
			// needs no wait.
			_sounds.PlaySound(null, "ding.wav", false, () => finished++);

			var play = Assert.Single(Plays());
			play.PlaybackCompleteCallback.Callback(play.RequestId).Wait();
			Assert.Equal(1, finished);
		}

		[Fact]
		public void BookmarksKeepCountingPastASpeechTag()
		{
			var marks = new List<string>();
			var bookmarks = new TTSBookmarkInfo(TTSHighlightType.HighlightWord, TTSRangeHighlightType.FillColor, Color.Yellow,
				TTSRangeHighlightType.FillColor, Color.Empty, (type, mark, info) => marks.Add(mark));
			// The "{:whisper}" tag sits between the spoken words.
			_sounds.ProcessAndSpeakText(null, "hi {:whisper} you there", false, bookmarks, null);
			WaitFor(() => _speech.Spoken.Count == 1);

			_speech.Report(ReadTextEvent.WordEvent(100, 1));
			// One word event yields marks numbered 0 to 2 with no gap or restart where the tag
			// stood.
			Assert.Equal(new[] { "highlight#0", "highlight#1", "highlight#2" }, marks);
		}
	}
}
