namespace PelteMex.Core
{
    /// <summary>
    /// The kinds of pieces a MyPromptBuilder holds.
    /// </summary>
    public enum MyPromptItemType
    {
        Text,
        Bookmark,
        Phonemes,
        SoundFile,
        Sound = SoundFile,
        Silence,
        Voice,
        Volume,
        Speed,
        Rate,
        Pitch,
        Emphasis,
        StartEmphasis,
        CancelEmphasis,
        Whisper,
        StartWhisper,
        CancelWhisper,
        Normal,
        ResetDefaults,
        Custom,
        SpeechEffect,
        Context,
        SpellBegin,
        SpellEnd,
        Image,
        Video
    }

    /// <summary>
    /// How the speech engine reads the text that follows; the zero value sets no context.
    /// </summary>
    public enum MPIContextType
    {
        None,
        E_mail_address
    }
}
