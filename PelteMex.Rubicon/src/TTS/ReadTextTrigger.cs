/*
 * Speech progress points: start, bookmark, word and end.
 */
namespace PelteMex.Rubicon.TTS
{
    public enum ReadTextTrigger
    {
        Start,
        Bookmark,
        Word,
        End
    }
}
