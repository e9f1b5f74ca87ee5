/*
 * An audio playback request with the fixed HaltAll type and no other data.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class HaltAllAudioPlaybackRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.HaltAll;
	}
}
