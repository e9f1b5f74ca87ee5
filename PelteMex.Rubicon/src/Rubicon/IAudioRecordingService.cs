namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Provide entry access to external services that provide audio recording capabilities.  Extracted from the Rubicon core as it has
    /// migrated to be external to the system.  Useful as long as factory needs the base interface defined, useful for external systems
    /// to bind to this interface.
    /// </summary>
	public interface IAudioRecordingService
	{
        /// <summary>
        /// Returns false when recording could not start.
        /// </summary>
        bool StartAudioRecording();
		/// <summary>
		/// Returns the recorded audio bytes once recording stops.
		/// </summary>
		byte[] EndAudioRecording();
	}
}
