namespace PelteMex.Core;

/// <summary>
/// Specifies the delegate for callbacks on TTS bookmark events.
/// </summary>
/// <param name="type">The type of TTS event.</param>
/// <param name="bookmark">The name of the bookmark encountered.</param>
/// <param name="info">Contains information about the bookmark event</param>
public delegate void TTSBookmarkCallback(TTSBookmarkCallbackType type, string bookmark, TTSBookmarkInfo info);
