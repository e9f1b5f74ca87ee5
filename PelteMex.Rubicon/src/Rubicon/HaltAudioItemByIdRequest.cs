/*
 * An audio playback request with the fixed Halt type that names its target by RequestId.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class HaltAudioItemByIdRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Halt;
        public string RequestId { get; set; }
    }
}
