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
    }
}
