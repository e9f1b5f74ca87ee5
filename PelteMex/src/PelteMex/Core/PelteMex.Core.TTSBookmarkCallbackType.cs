namespace PelteMex.Core;

/// <summary>
/// Specifies the type of TTS bookmark event.
/// </summary>
public enum TTSBookmarkCallbackType
{
    /// <summary>
    /// Raised when speaking for the given bookmark is started.
    /// </summary>
    Start,
    /// <summary>
    /// Raised when speaking hits the given bookmark.
    /// </summary>
    Mark,
    /// <summary>
    /// Raised when speaking for the given bookmark is complete.
    /// </summary>
    End,
    /// <summary>
    /// Raised for each word as it is spoken, through its bookmark.
    /// </summary>
    LowLevel = Mark,
    Bookmark = Mark
}
