/*
 * Holds a run of plain text in one format and speech style, addressed by character index. It
 * provides the edits TextLine builds on: insert, inclusive-range removal, splitting at an index,
 * and joining with the next chunk. A chunk may carry a named marker at an index; Remove, SplitAt
 * and Join adjust that index so it stays on the same character or on the nearest one that
 * survives. Each edit ends with InvalidateCache.
 */
namespace PelteMex.Atom
{
    /// <summary>
    /// Plain text of one format; each character is a caret position.
    /// </summary>
    public class TextChunk : ContentChunk
    {
        protected UnicodeText _text;

        public UnicodeText UnicodeText => _text;

        public TextChunk(TextLine line, TextFormatting format, SpeechStyle style, string text)
            : base(line, format, style)
        {
            _text = new UnicodeText(text);
        }

        public override ContentChunk DeepCopyOf()
        {
            return new TextChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), _text.Text);
        }

        public override int LastIndex()
        {
            // An empty chunk gives -1, which TextLine counts as zero offsets.
            return _text.Length - 1;
        }

        public override string CharacterAt(int idx)
        {
            // Out-of-range indexes give an empty string instead of throwing.
            return idx >= 0 && idx < _text.Length ? _text.Text.Substring(idx, 1) : string.Empty;
        }

        public override string GetText(int pos1, int pos2)
        {
            // Negative bounds mean the start and the end, and pos2 past the end is clamped. For
            // example, "hello" with (1, -1) gives "ello". An empty chunk gives "", because pos2
            // becomes -1 and is then less than pos1.
            if (pos1 < 0) pos1 = 0;
            if (pos2 < 0 || pos2 > LastIndex()) pos2 = LastIndex();
            return pos2 < pos1 ? "" : _text.Text.Substring(pos1, pos2 - pos1 + 1);
        }

        public override string GetSpeakingText(int pos1, int pos2)
        {
            return Escape(GetText(pos1, pos2));
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            return (includeFormatting ? _format.GetMarkup(prevFormat) : "") + Escape(GetText(pos1, pos2));
        }

        /// <summary>
        /// Literal braces written as markup.
        /// </summary>
        public static string Escape(string text)
        {
            // Only opening braces are doubled; "a{b}" becomes "a{{b}".
            return text.Replace("{", "{{");
        }

        public bool StartsWithSpace()
        {
            return _text.Length > 0 && char.IsWhiteSpace(_text.Text[0]);
        }

        public bool EndsWithSpace()
        {
            return _text.Length > 0 && char.IsWhiteSpace(_text.Text[_text.Length - 1]);
        }

        public void Insert(int idx, string text)
        {
            _text.Text = _text.Text.Insert(idx, text);
            InvalidateCache();
        }

        /// <summary>
        /// Removes the characters from pos1 to pos2 inclusive.
        /// </summary>
        public void Remove(int pos1, int pos2)
        {
            // A marker after the range moves back by the removed count: a marker at 7 with
            // characters 2 to 4 removed moves to 4. A marker inside the range moves to pos1, and
            // one before it stays.
            _text.Text = _text.Text.Remove(pos1, pos2 - pos1 + 1);
            if (MarkerName != null && MarkerIndex > pos2) MarkerIndex -= pos2 - pos1 + 1;
            else if (MarkerName != null && MarkerIndex >= pos1) MarkerIndex = pos1;
            InvalidateCache();
        }

        /// <summary>
        /// Cuts the chunk before idx; the returned chunk holds the rest, with the marker if it
        /// lies there.
        /// </summary>
        public TextChunk SplitAt(int idx)
        {
            // The rest shares this chunk's speech style instance, which keeps the two halves
            // joinable by CanJoin; the format is copied.
            var rest = new TextChunk(_parentTextLine, new TextFormatting(_format), _speechStyle, _text.Text.Substring(idx));
            // A marker at exactly idx goes to the rest. With the marker at 5 and a split at 3, the
            // rest gets marker 2 and this chunk loses its marker.
            if (MarkerName != null && MarkerIndex >= idx)
            {
                rest.MarkerName = MarkerName;
                rest.MarkerIndex = MarkerIndex - idx;
                MarkerName = null;
            }
            _text.Text = _text.Text.Substring(0, idx);
            InvalidateCache();
            return rest;
        }

        /// <summary>
        /// Whether next can join this chunk: both plain text, same format and speech style.
        /// </summary>
        public bool CanJoin(ContentChunk next)
        {
            // Styles must be the same instance, not merely equal. At most one side may carry a
            // marker, since a chunk holds only one.
            return TextContent.IsReallyTextChunk(this) && next != null && TextContent.IsReallyTextChunk(next) &&
                _format.SameAs(next.TextFormat) && _speechStyle == next.TheSpeechStyle &&
                (MarkerName == null || next.MarkerName == null);
        }

        public void Join(TextChunk next)
        {
            if (next.MarkerName != null)
            {
                MarkerName = next.MarkerName;
                // The shift uses this chunk's length before the texts are joined: with "ab" here
                // and next's marker at 1, the marker becomes 3.
                MarkerIndex = next.MarkerIndex + _text.Length;
            }
            _text.Text += next._text.Text;
            InvalidateCache();
        }
    }
}
