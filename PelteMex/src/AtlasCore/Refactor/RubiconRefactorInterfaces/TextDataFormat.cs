namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// The text forms the clipboard is asked for.
    /// </summary>
    public enum TextDataFormat
    {
        Text,
        UnicodeText
    }
}
