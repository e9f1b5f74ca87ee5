namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Describes the type of request the consumer of this system is submitting.  Use it to determine how to proceed with your audio request.
    /// Encapsulates all different parameters the various audio service method contain.
    /// </summary>
    public enum AudioPlaybackRequestType
    {
        /// <summary>
        /// Halt stops one playback while HaltAll stops every one; the Service members suspend or
        /// resume the whole service.
        /// </summary>
        Play,
        Pause,
        Resume,
        Halt,
        HaltAll,
        SuspendService,
        ResumeService
    }
}
