/*
 * An audio playback request with the fixed Play type, carrying the source URI, an id for the item
 * and a completion callback.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class PlayAudioFromUriRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Play;
        public string RequestUri { get; set; }
        public string RequestId { get; set; }
        public IRubiconCallback PlaybackCompleteCallback { get; set; }
    }
}
