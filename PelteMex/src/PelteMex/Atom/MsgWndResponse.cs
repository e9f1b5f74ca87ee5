/*
 * Message-window responses: speak, move the cursor, speak a word or show a symbol.
 */
namespace PelteMex.Atom;

public enum MsgWndResponse
{
    Speak,
    MoveCursor,
    SpeakWord,
    ShowSymbol
}
