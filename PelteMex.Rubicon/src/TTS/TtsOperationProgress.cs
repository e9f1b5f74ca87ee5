namespace PelteMex.Rubicon.TTS
{
    /// <summary>
    /// One progress report of a voice operation such as an install, sent on to the front end.
    /// </summary>
    public class TtsOperationProgress
    {
        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public float Progress { get; set; }
        public bool Complete { get; set; }
        public bool Error { get; set; }
        public RubiconVoiceInfo VoiceInfo { get; set; }
    }
}
