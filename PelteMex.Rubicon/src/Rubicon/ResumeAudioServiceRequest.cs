/*
 * An audio playback request with the fixed ResumeService type, carrying a RequestId.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class ResumeAudioServiceRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.ResumeService;
        public string RequestId { get; set; }
    }
}
