namespace PelteMex.Rubicon.TTS
{
    /// <summary>
    /// This delegate is sent to the TextToSpeechService and called by the core when speech state changes (encounters a bookmark, word, etc.) 
    /// </summary>
    public delegate void SpeechDelegate(string speechText, ReadTextEvent readTextEvent, object tag);
}
