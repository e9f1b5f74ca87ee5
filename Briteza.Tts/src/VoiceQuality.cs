namespace Briteza.Tts
{
    /// <summary>
    /// Unknown is last, so Low is the default value.
    /// </summary>
    public enum VoiceQuality
    {
        /// <summary>
        /// Low quality recordings at low-to-medium sample rate.
        /// </summary>
        Low,

        /// <summary>
        /// Medium quality recordings at at least 44.1kHz sampling rate.
        /// </summary>
        Medium,

        /// <summary>
        /// High quality recordings of at least 44.1kHz sampling rate.
        /// </summary>
        High,

        /// <summary>
        /// Unknown quality level.
        /// </summary>
        Unknown,

        // Older names of the members above, still used by engines.
        Basic = Low,
        Standard = Medium,
    }
}
