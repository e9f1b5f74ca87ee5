namespace Briteza.Tts
{
    /// <summary>
    /// Result of one TryGetData pull from the stream.
    /// </summary>
    public enum TtsAudioStreamStatus
    {
        Data,
        Finished,
        Halted,

        // Older names of the members above, still used by engines.
        OK = Data,
        Done = Finished,
        Cancel = Halted,
    }
}
