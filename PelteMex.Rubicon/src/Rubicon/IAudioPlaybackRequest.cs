namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Encapsulates all different parameters the various audio service method contain.  Thread safe as along as you don't consume it in a background thread.
    /// Intended for method SendAudioPlaybackRequest calls, though the various atoms present system expansion properties using it, so we need it defined
    /// before the unmanaged mapping tool ships.
    /// 
    /// Makes it convenient to pass around an audio playback packet in a unit object that encapsulates all the possible needed parameters, and can be updated
    /// with additional details.
    /// </summary>
    public interface IAudioPlaybackRequest
    {
        /// <summary>
        /// Describes the type of request the consumer of this system is submitting.  Use it to determine how to proceed with your audio request.
        /// </summary>
        AudioPlaybackRequestType RequestType { get; }
    }
}
