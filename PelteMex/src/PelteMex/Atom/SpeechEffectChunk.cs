/*
 * Holds the name of a speech engine effect and writes it as one speechEffect tag. The same tag
 * serves saved markup (after format tags when asked) and the speaking text, so one encoder covers
 * both.
 */
namespace PelteMex.Atom
{
    /// <summary>
    /// A short sound effect of the speech engine, played where it stands.
    /// </summary>
    public class SpeechEffectChunk : ContentChunk
    {
        public string Effect { get; }

        public SpeechEffectChunk(TextLine line, TextFormatting format, SpeechStyle style, string effect)
            : base(line, format, style)
        {
            Effect = effect;
        }

        public static string EncodeMarkup(string effect)
        {
            return "{:speechEffect='" + TextContent.EmbeddableLabel(effect) + "'}";
        }

        public override ContentChunk DeepCopyOf()
        {
            // Format and style are copied, so the copy can be restyled without touching this
            // chunk.
            return new SpeechEffectChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), Effect);
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            return (includeFormatting ? _format.GetMarkup(prevFormat) : "") + EncodeMarkup(Effect);
        }

        public override string GetSpeakingText(int pos1, int pos2)
        {
            // The range is ignored; the effect is never spoken in part.
            return EncodeMarkup(Effect);
        }
    }
}
