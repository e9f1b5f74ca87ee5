/*
 * Describes one speech progress notification: start, end, a reached bookmark, or the word being
 * spoken with its position in the text. Because the constructor is private, instances come only
 * from the static members, which set every field that does not apply to null or -1.
 */
namespace Briteza.Tts
{
    public class ReadTextEvent
    {
        public ReadTextTrigger Trigger { get; set; }
        public string BookmarkName { get; set; }
        public int TextOffset { get; set; }
        public int TextLength { get; set; }

        /// <summary>
        /// Copies all four fields into a new instance, so changing the copy leaves src untouched,
        /// including the shared Start and End instances.
        /// </summary>
        public static ReadTextEvent Factory(ReadTextEvent src)
        {
            return new ReadTextEvent()
            {
                Trigger = src.Trigger,
                BookmarkName = src.BookmarkName,
                TextOffset = src.TextOffset,
                TextLength = src.TextLength
            };
        }

        /// <summary>
        /// One instance is shared by every caller, and its setters are public, so changing a field
        /// changes it for every user.
        /// </summary>
        public static ReadTextEvent Start { get; } = new ReadTextEvent
        {
            Trigger = ReadTextTrigger.Start,
            BookmarkName = null,
            TextOffset = -1,
            TextLength = -1,
        };

        public static ReadTextEvent End { get; } = new ReadTextEvent
        {
            Trigger = ReadTextTrigger.End,
            BookmarkName = null,
            TextOffset = -1,
            TextLength = -1,
        };

        public static ReadTextEvent BookmarkEvent( string bookmark )
        {
            return new ReadTextEvent
            {
                Trigger = ReadTextTrigger.Bookmark,
                BookmarkName = bookmark,
                TextOffset = -1,
                TextLength = -1,
            };
        }

        /// <summary>
        /// Offset and length index into the spoken text. For example, WordEvent(6, 5) marks "world"
        /// in "Hello world".
        /// </summary>
        public static ReadTextEvent WordEvent( int textOffset, int textLength )
        {
            return new ReadTextEvent
            {
                Trigger = ReadTextTrigger.Word,
                BookmarkName = null,
                TextOffset = textOffset,
                TextLength = textLength,
            };
        }

        private ReadTextEvent()
        {
        }
    }
}
