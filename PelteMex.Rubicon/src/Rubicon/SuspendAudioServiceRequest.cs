/*
 * An audio playback request with the fixed SuspendService type, carrying a RequestId.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class SuspendAudioServiceRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.SuspendService;
        public string RequestId { get; set; }
    }
}
