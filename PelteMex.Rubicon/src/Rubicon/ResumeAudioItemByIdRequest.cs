/*
 * An audio playback request with the fixed Resume type that names its target by RequestId.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class ResumeAudioItemByIdRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Resume;
        public string RequestId { get; set; }
    }
}
