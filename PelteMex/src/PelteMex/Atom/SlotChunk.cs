/*
 * A chunk that holds a named slot and its current value. Both plain text and speaking text are
 * just the value, which is ignored of the requested range. Markup is the slot markup, optionally
 * preceded by format markup relative to the previous format. Each chunk has its own builder, which
 * is reused across calls.
 */
using System.Drawing;
using System.Text;
using PelteMex.Core;

namespace PelteMex.Atom
{
    public class SlotChunk : ContentChunk
    {
        private string _slotName;
        private string _value;
        private Color _slotColor;

        public string SlotName
        {
            get { return _slotName; }
            set { _slotName = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public Color SlotColor
        {
            get { return _slotColor; }
            set { _slotColor = value; }
        }

        public static string EncodeMarkup(string slotName, string value)
        {
            // Both the slot name and the value pass through EmbeddableLabel before being quoted.
            return "{:slot='" + TextContent.EmbeddableLabel(slotName) + "' value='" + TextContent.EmbeddableLabel(value) + "'}";
        }

        private StringBuilder _markedUpTextBuilder = new StringBuilder();

        public SlotChunk(TextLine line, TextFormatting format, SpeechStyle style, string slotname, string slotvalue)
            : base(line, format, style)
        {
            _slotName = slotname;
            _value = slotvalue;
            // New slots start blue. DeepCopyOf goes through this constructor, so a copy gets blue
            // rather than the source's SlotColor.
            _slotColor = Color.Blue;
        }

        public override ContentChunk DeepCopyOf()
        {
            return new SlotChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle),
                _slotName, _value);
        }

        public override bool IsSelectable()
        {
            return true;
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            // The builder is cleared on each call, so earlier results do not leak into later ones.
            _markedUpTextBuilder.Length = 0;
            if (includeFormatting)
            {
                _markedUpTextBuilder.Append(_format.GetMarkup(prevFormat));
            }

            _markedUpTextBuilder.Append(EncodeMarkup(_slotName, _value));
            return _markedUpTextBuilder.ToString();
        }

        public override string GetText(int pos1, int pos2)
        {
            // The range arguments are ignored. A null value gives null text, which
            // GetMatchPositions skips.
            return _value;
        }

        public override string GetSpeakingText(int pos1, int pos2)
        {
            return _value;
        }
    }
}
