namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Provides an entry point for making requests to play back, pause, and halt/interrupt audio.  Where possible you should have a bridge method
    /// in a render atom, but for cases where that doesn't work consumers may use this service.
    /// 
    /// As of the dotnet migration, formerly Rubicon system managed user interaction expansion properties may now invoke this service directly.
    /// For external render atom entry points still defined as res on, user interaction expansion method invocations, actions may cal the bridge
    /// down to this method where we may continue processing and catch potential errors.
    /// </summary>
    public interface IAudioPlaybackService
    {
        /// <summary>
        /// Used for playback control of audio in distinct cases where playback is outside the main TTS API scope.
        /// </summary>
        /// <param name="request">Information about the audio playback to execute.</param>
        void ProcessAudioPlaybackRequest(IAudioPlaybackRequest request);
    }
}
