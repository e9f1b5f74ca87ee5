/*
 * Represents a sound, by its id, inside a text line. The chunk writes the same sound tag both into
 * saved markup (after any format tags) and into the text for the speech engine. The id passes
 * through TextContent.EmbeddableLabel before it goes between the quotes.
 */
namespace PelteMex.Atom
{
    /// <summary>
    /// A sound played where it stands when the text is spoken.
    /// </summary>
    public class SoundChunk : ContentChunk
    {
        public string SoundId { get; }

        public SoundChunk(TextLine line, TextFormatting format, SpeechStyle style, string soundId)
            : base(line, format, style)
        {
            SoundId = soundId;
        }

        public static string EncodeMarkup(string soundId)
        {
            return "{:sound='" + TextContent.EmbeddableLabel(soundId) + "'}";
        }

        public override ContentChunk DeepCopyOf()
        {
            // The copy keeps the same parent line but gets its own TextFormatting and SpeechStyle,
            // so later changes to one chunk's format or style do not reach the other.
            return new SoundChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), SoundId);
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            return (includeFormatting ? _format.GetMarkup(prevFormat) : "") + EncodeMarkup(SoundId);
        }

        public override string GetSpeakingText(int pos1, int pos2)
        {
            // pos1 and pos2 are ignored: a sound is always spoken whole, whatever range is asked
            // for.
            return EncodeMarkup(SoundId);
        }
    }
}
