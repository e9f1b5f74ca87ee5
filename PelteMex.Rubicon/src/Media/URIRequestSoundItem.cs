/*
 * Plays a sound by sending a play request for its URI to the audio playback service, tagged with
 * the item's SoundItemId as a string. Halt, Pause and Resume send requests carrying the same id,
 * so they address only this item's playback, and the service's completion callback marks the item
 * done.
 */
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Media
{
    public class URIRequestSoundItem : SoundItem
    {
        private string _requestUri;
        private IAudioPlaybackService _audioService;

        /// <summary>
        /// Builds the item with no finish callback.
        /// </summary>
        public URIRequestSoundItem(string fileName, IAudioPlaybackService _audioService)
            :this(fileName, _audioService, null)
        { }

        public URIRequestSoundItem(string requestUri, IAudioPlaybackService audioService, SoundFinishedCallback finishedCallback)
                : base(false, null, finishedCallback)
        {
            _requestUri = requestUri;
            _audioService = audioService;
        }

        #region Play Functions

        protected override void DoPlayNow()
        {
            var playRequest = new PlayAudioFromUriRequest();
            playRequest.RequestUri = _requestUri;
            playRequest.RequestId = SoundItemId.ToString();
            // The completed id is not checked, because the callback is created for this item
            // alone.
            playRequest.PlaybackCompleteCallback = RubiconCallbackBuilder.Instance.Create<string>(_player_ItemCompleted);
            _audioService.ProcessAudioPlaybackRequest(playRequest);
        }

        private void _player_ItemCompleted(string id)
        {
            DonePlayNow();
        }

        #endregion

        #region Buttons

        public override void Halt()
        {
            // The item is marked done before the halt request goes out, so a halted item counts as
            // finished right away.
            DonePlayNow();
            var request = new HaltAudioItemByIdRequest();
            request.RequestId = SoundItemId.ToString();
            _audioService.ProcessAudioPlaybackRequest(request);
        }

        public override void Pause()
        {
            var request = new PauseAudioItemByIdRequest();
            request.RequestId = SoundItemId.ToString();
            _audioService.ProcessAudioPlaybackRequest(request);
        }

        public override void Resume()
        {
            var request = new ResumeAudioItemByIdRequest();
            request.RequestId = SoundItemId.ToString();
            _audioService.ProcessAudioPlaybackRequest(request);
        }

        #endregion
    }
}
