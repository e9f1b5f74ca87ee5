/*
 * An audio playback request with the fixed Pause type that names its target by RequestId.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class PauseAudioItemByIdRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Pause;
        public string RequestId { get; set; }
    }
}
