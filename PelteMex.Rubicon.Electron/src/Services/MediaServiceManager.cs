using System;
using System.Threading.Tasks;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Rubicon.Media;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.TTS;

namespace PelteMex.Rubicon.Electron.Services
{
	/// <summary>
	/// Joins the front end's playback and recording services and the speech service under one
	/// sound manager. Media files are handed to the front end as media:// URIs naming the
	/// project's embedded file.
	/// </summary>
	internal class MediaServiceManager : IMediaServiceManager
	{
		private readonly ITextToSpeechService _textToSpeechService;

		public MediaServiceManager(IAudioPlaybackService playbackService, IAudioRecordingService recordingService, ITextToSpeechService textToSpeechService)
		{
			_textToSpeechService = textToSpeechService;
			SoundManager = new SoundManager(this, playbackService, recordingService, textToSpeechService);
		}

		public ISoundManager SoundManager { get; }

		public string BuildUri(string atomMediaFile) => "media://" + Uri.EscapeDataString(atomMediaFile);

		public void StartService() => ((SoundManager) SoundManager).StartAudioService();

		public Task Initialize() => _textToSpeechService?.InitializeTtsService() ?? Task.CompletedTask;

		public void SuspendService()
		{
			((SoundManager) SoundManager).SuspendManager();
			_textToSpeechService?.SuspendService();
		}

		public void ResumeService()
		{
			_textToSpeechService?.ResumeService();
			((SoundManager) SoundManager).ResumeManager();
		}
	}
}
