/*
 * A text chunk whose label is drawn with a symbol and saved as one {:button} tag holding the
 * label, symbol id, sense, height, sound and speech text. TextLine.ChunkFromTag reads the tag back
 * using the same attribute names and defaults, so this writer and that reader must change
 * together. When spoken, a sound file wins over speech text, and either one replaces the label.
 */
using System.Text;
using PelteMex.LWData;

namespace PelteMex.Atom
{
    /// <summary>
    /// A word shown with its symbol. Its label's characters are caret positions as in text, but it
    /// is never split or joined with text; it may speak a sound or other words in place of its label.
    /// </summary>
    public class SymButtonChunk : TextChunk
    {
        /// <summary>
        /// May be null; the encoder then writes an empty symbol attribute and no sense.
        /// </summary>
        protected SymbolReference _symbolRef;
        protected StringBuilder _markedUpTextBuilder = new StringBuilder();

        public SymbolReference SymbolRef => _symbolRef;
        public string SoundFile { get; }
        public string SpeechText { get; }
        public int Height { get; }
        public bool HighlightSymbol { get; set; }

        public SymButtonChunk(TextLine line, TextFormatting format, SpeechStyle style, string label, SymbolReference symbolRef, int height)
            : this(line, format, style, label, symbolRef, null, null, height)
        {
        }

        public SymButtonChunk(TextLine line, TextFormatting format, SpeechStyle style, string label, SymbolReference symbolRef,
            string soundFile, string speechText, int height)
            : base(line, format, style, label)
        {
            _symbolRef = symbolRef;
            SoundFile = soundFile;
            SpeechText = speechText;
            Height = height;
        }

        public override ContentChunk DeepCopyOf()
        {
            // A null symbol reference stays null; any other is cloned, so the copy does not hold
            // this chunk's reference object.
            return new SymButtonChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), _text.Text,
                _symbolRef == null ? null : _symbolRef.Clone(), SoundFile, SpeechText, Height);
        }

        public static string EncodeMarkup(string label, SymbolReference symbolRef)
        {
            // Height -1 means no height attribute, since the full encoder writes height only when
            // it is 0 or more.
            return EncodeMarkup(label, symbolRef, null, null, -1);
        }

        public static string EncodeMarkup(string label, SymbolReference symbolRef, string soundFile, string speechText, int height)
        {
            // Attributes always come in the order label, symbol, sense, height, sound, speech. The
            // symbol attribute is always present, even when empty.
            var sb = new StringBuilder("{:button label='").Append(TextContent.EmbeddableLabel(label)).Append("' symbol='");
            if (symbolRef != null)
            {
                sb.Append(TextContent.EmbeddableLabel(symbolRef.MarkupIdentifier));
            }
            sb.Append('\'');
            // Sense 0 is left out; SymbolFromTag in TextLine reads a missing sense back as 0.
            if (symbolRef != null && symbolRef.SenseId != 0)
            {
                sb.Append(" sense='").Append(symbolRef.SenseId).Append('\'');
            }
            // 0 is a valid height and is written; only negative values are omitted. ChunkFromTag
            // reads a missing height as -1.
            if (height >= 0)
            {
                sb.Append(" height=").Append(height);
            }
            if (!string.IsNullOrEmpty(soundFile))
            {
                sb.Append(" sound='").Append(TextContent.EmbeddableLabel(soundFile)).Append('\'');
            }
            if (!string.IsNullOrEmpty(speechText))
            {
                sb.Append(" speech='").Append(TextContent.EmbeddableLabel(speechText)).Append('\'');
            }
            return sb.Append('}').ToString();
        }

        /// <summary>
        /// A button is written whole, whatever part of it is asked for.
        /// </summary>
        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            return (includeFormatting ? _format.GetMarkup(prevFormat) : "") + EncodeMarkup(_text.Text, _symbolRef, SoundFile, SpeechText, Height);
        }

        public override string GetSpeakingText(int pos1, int pos2)
        {
            // With a sound file, only the sound is played and the label is not spoken.
            if (!string.IsNullOrEmpty(SoundFile))
            {
                return "{:sound='" + TextContent.EmbeddableLabel(SoundFile) + "'}";
            }
            // Speech text is sent in a ttsonly tag in place of the label.
            if (!string.IsNullOrEmpty(SpeechText))
            {
                return "{:ttsonly='" + TextContent.EmbeddableLabel(SpeechText) + "'}";
            }
            // -1, -1 asks the base for the whole label, so a partial range still speaks the full
            // word.
            return base.GetSpeakingText(-1, -1);
        }

        public override bool IsSelectable()
        {
            return true;
        }
    }
}
