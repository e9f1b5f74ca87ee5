/*
 * Points in spoken text that raise events: start, bookmark, word, end.
 */
namespace Briteza.Tts
{
    public enum ReadTextTrigger
    {
        Start,
        Bookmark,
        Word,
        End,
    }
}
