/*
 * A symbol button chunk that also carries a slot name and a filler value. Its static EncodeMarkup
 * writes the full slotButton markup including a height. GetMarkedUpText rebuilds similar markup
 * from the chunk's label, symbol reference, slot and filler, optionally preceded by format markup.
 * Copies clone the symbol reference when one is present.
 */
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.Atom
{
    public class SlotButtonChunk : SymButtonChunk
    {
        private string _slot;
        private string _filler;

        public string Slot
        {
            get { return _slot; }
        }

        public string Filler
        {
            get { return _filler; }
        }

        public SlotButtonChunk(TextLine line, TextFormatting format, SpeechStyle style, string label, SymbolReference symbolRef, string slot, string filler)
            :base(line, format, style, label, symbolRef, -1)
        {
            _slot = slot;
            _filler = filler;
        }

        public override ContentChunk DeepCopyOf()
        {
            // The label is taken from the chunk's current UnicodeText. The symbol reference is
            // cloned only when present, so a copy keeps a null reference as null.
            return new SlotButtonChunk(_parentTextLine, new 
                 TextFormatting(_format), SpeechStyle.Copy(_speechStyle), UnicodeText.Text, _symbolRef == null ? null : _symbolRef.Clone(), _slot, _filler);
        }

        public static string EncodeMarkup(string label, SymbolReference symbolRef, int height, string slot, string filler)
        {
            string result = null;

            // Three forms: with no symbol reference, the symbol attribute is written empty. With
            // sense 0, the sense attribute is left out. Otherwise the sense is written after the
            // symbol. The label, symbol identifier, slot and value all pass through
            // EmbeddableLabel, while the height is written as a plain number.
            if (symbolRef == null)
            {
                result = "{:slotButton" +
                    " label='" + TextContent.EmbeddableLabel(label) +
                    "' symbol='" + "'" +
                    " height=" + height +
                    " slot='" + TextContent.EmbeddableLabel(slot) +
                    "' value='" + TextContent.EmbeddableLabel(filler) +
                    "'}";
            }
            else if (symbolRef.SenseId == 0)
            {
                result = "{:slotButton" +
                    " label='" + TextContent.EmbeddableLabel(label) +
                    "' symbol='" + TextContent.EmbeddableLabel(symbolRef.MarkupIdentifier) + "'" +
                    " height=" + height +
                    " slot='" + TextContent.EmbeddableLabel(slot) +
                    "' value='" + TextContent.EmbeddableLabel(filler) +
                    "'}";
            }
            else
            {
                result = "{:slotButton" +
                    " label='" + TextContent.EmbeddableLabel(label) +
                    "' symbol='" + TextContent.EmbeddableLabel(symbolRef.MarkupIdentifier) + "'" +
                        " sense='" + symbolRef.SenseId.ToString() + "'" +
                    " height=" + height +
                    " slot='" + TextContent.EmbeddableLabel(slot) +
                    "' value='" + TextContent.EmbeddableLabel(filler) +
                    "'}";
            }
            
            return result;
        }

        /// <summary>
        /// Here the label, slot and value are passed through EmbeddableLabel as they are in
        /// EncodeMarkup, but height is not written.
        /// </summary>
        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            // The shared builder is reset on each call, and the returned string is a separate
            // copy.
            _markedUpTextBuilder.Length = 0;

            if (includeFormatting)
            {
                _markedUpTextBuilder.Append(_format.GetMarkup(prevFormat));
            }

            _markedUpTextBuilder.Append("{:slotButton label='");
            _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(UnicodeText.Text));

            _markedUpTextBuilder.Append("' symbol='");

            // With no symbol reference, the markup still contains an empty symbol attribute and no
            // sense.
            if (_symbolRef != null)
            {
                _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(_symbolRef.MarkupIdentifier));
            }

            _markedUpTextBuilder.Append("'");

            if (_symbolRef != null && _symbolRef.SenseId != 0)
            {
                _markedUpTextBuilder.Append(" sense='");
                _markedUpTextBuilder.Append(_symbolRef.SenseId);
                _markedUpTextBuilder.Append("'");
            }

            _markedUpTextBuilder.Append(" slot='");
            _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(_slot));
            _markedUpTextBuilder.Append("' value='");
            _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(_filler));
            _markedUpTextBuilder.Append("'}");

            return _markedUpTextBuilder.ToString(); 
        }

        public override bool IsSelectable()
        {
            // Slot buttons can be selected as a whole chunk.
            return true;
        }
    }
}
