/*
 * Works out a chunk's size from its kind and its display text, and turns it into draw shapes for
 * the text layout. Display text, font and one cached measurement feed both the size queries and
 * Draw; sizes are recomputed on each call while the measurement stays until InvalidateCache. The
 * caret helpers IndexFromX and XFromIndex measure growing prefixes of the display text, and
 * HighlightRect uses them to place highlight bands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing.Text
{
    /// <summary>
    /// Measures and draws one chunk through the host's text measurement. Text shows its
    /// characters (stars for a password); a symbol button its label over its symbol's height; an
    /// image its size; a tab reaches the next tab stop; the end of a paragraph has no width; other
    /// chunks show the short text of their kind in brackets.
    /// </summary>
    public class ChunkRenderer : IContentChunkRenderer
    {
        private readonly ContentChunk _chunk;
        /// <summary>
        /// Measurement of the display text, made on first use by Measured and dropped by
        /// InvalidateCache; null means not yet measured.
        /// </summary>
        private TextMeasurement _measured;

        public ChunkRenderer(ContentChunk chunk)
        {
            _chunk = chunk;
        }

        /// <summary>
        /// A chunk without a line, a line without a paragraph or a paragraph without content gives
        /// null here.
        /// </summary>
        private TextContent Content => _chunk.OwningLine?.OwningParagraph?.OwningContent;

        /// <summary>
        /// Falls back from the chunk's format to the content's base format, then to the default 12
        /// point Arial when neither gives a font.
        /// </summary>
        private FontDescr Font => (_chunk.TextFormat ?? Content?.BaseTextFormat)?.FontDescr ?? new FontCalculator().GetDefaultFont();

        private string DisplayText
        {
            get
            {
                switch (_chunk)
                {
                    case TextChunk text:
                        // Stars replace characters only in a password content and only for a real
                        // text chunk, one per character, so widths and caret positions follow the
                        // masked text.
                        return Content != null && Content.IsPassword && TextContent.IsReallyTextChunk(text)
                            ? new string('*', text.UnicodeText.Length) : text.UnicodeText.Text;
                    case SlotChunk slot:
                        return "<" + slot.Value + ">";
                    case CodeChunk code:
                        return code.Value ?? "[" + code.Code + "]";
                    case SoundChunk sound:
                        return "[" + sound.SoundId + "]";
                    case SpeechEffectChunk effect:
                        return "[" + effect.Effect + "]";
                    case SilenceChunk silence:
                        // Milliseconds become seconds, so 1500 shows as 1.5 seconds inside the
                        // brackets.
                        return "[" + silence.Milliseconds / 1000.0 + "s]";
                    case KeyChunk _:
                        return "[key]";
                    case SpeechStyleChunk _:
                        return "[~]";
                    default:
                        return "";
                }
            }
        }

        private TextMeasurement Measure(string text, FontDescr font)
        {
            // A null answer from the host becomes an empty measurement, so callers read its fields
            // without a null check.
            return TextRendering.Service.MeasureText(new TextMeasureRequest(text, new AtomFont(font))) ?? new TextMeasurement();
        }

        /// <summary>
        /// Empty text is measured as "Ag" so the chunk still gets the font's height and descent,
        /// while GetLocalWidth gives it zero width.
        /// </summary>
        private TextMeasurement Measured => _measured ??= Measure(DisplayText.Length == 0 ? "Ag" : DisplayText, Font);

        /// <summary>
        /// Only a symbol button with a symbol and a positive height adds room; every other chunk
        /// gets 0.
        /// </summary>
        private float SymbolHeight => _chunk is SymButtonChunk button && button.SymbolRef != null && button.Height > 0 ? button.Height : 0;

        public Single GetLocalWidth()
        {
            switch (_chunk)
            {
                case EndOfParaChunk _:
                    return 0;
                case ImageChunk image:
                    return image.Width;
                case AtomChunk atom:
                    return atom.Atom.LocalRect.Width;
                case TabChunk _:
                    // A tab fills from where it starts in the line to the next tab stop.
                    return Content == null ? 0 : Content.WidthToNextTabStop(XInLine());
                default:
                    return DisplayText.Length == 0 ? 0 : Measured.Width;
            }
        }

        public Single GetWidth()
        {
            // A symbol button is at least as wide as its symbol is tall, e.g. a 10 wide label over
            // a 16 high symbol is 16 wide.
            return Math.Max(GetLocalWidth(), SymbolHeight);
        }

        public Single GetHeight()
        {
            float desc;
            return GetHeight(out desc);
        }

        public Single GetHeight(out Single desc)
        {
            switch (_chunk)
            {
                case ImageChunk image:
                    // Images and atoms have no descent, so the line sets their whole height above
                    // its baseline.
                    desc = 0;
                    return image.Height;
                case AtomChunk atom:
                    desc = 0;
                    return atom.Atom.LocalRect.Height;
                default:
                    // The symbol height is added above the measured text, which Draw places below
                    // the symbol.
                    desc = Measured.Descent;
                    return Measured.Height + SymbolHeight;
            }
        }

        private float XInLine()
        {
            float x = 0;
            foreach (ContentChunk chunk in _chunk.OwningLine.Chunks)
            {
                // Stops at this chunk by reference; the widths of the chunks before it give its x,
                // and a tab among them works out its own width the same way.
                if (chunk == _chunk) break;
                x += chunk.GetWidth();
            }
            return x;
        }

        public Single MeasureDisplayStringWidth(IAtomDC dc, string text, FontDescr fontDescr)
        {
            return string.IsNullOrEmpty(text) ? 0 : Measure(text, fontDescr).Width;
        }

        public int SplitAt(IAtomDC dc, string text, FontDescr fontDescr, Single maxWidth)
        {
            return TextRendering.Service.SplitAt(new TextSplitRequest(text, new AtomFont(fontDescr), maxWidth));
        }

        public int SplitAtExact(IAtomDC dc, string text, FontDescr fontDescr, Single maxWidth)
        {
            return TextRendering.Service.SplitAtExact(new TextSplitRequest(text, new AtomFont(fontDescr), maxWidth));
        }

        public void InvalidateCache()
        {
            // Widths and heights derived from the measurement follow on the next call.
            _measured = null;
        }

        /// <summary>
        /// The character whose left half holds x.
        /// </summary>
        public int IndexFromX(float x)
        {
            string text = DisplayText;
            float left = 0;
            for (int i = 0; i < text.Length; i++)
            {
                float right = MeasureDisplayStringWidth(null, text.Substring(0, i + 1), Font);
                // Returns the first character whose midpoint lies right of x, e.g. with two 10
                // wide characters x = 4 gives 0, x = 12 gives 1 and x = 25 gives 2, the end of the
                // text.
                if (x < (left + right) / 2)
                {
                    return i;
                }
                left = right;
            }
            return text.Length;
        }

        public float XFromIndex(int idx)
        {
            string text = DisplayText;
            // An index past the end is clamped, so it gives the full text width.
            return MeasureDisplayStringWidth(null, text.Substring(0, Math.Min(idx, text.Length)), Font);
        }

        public IEnumerable<IDrawShape> DrawTo(IAtomDC dc, RectangleF rect)
        {
            return Draw(dc, rect.X, rect.Y, rect.Width, null);
        }

        /// <summary>
        /// The chunk's shapes with its top left at x, y: background, highlights, then the text.
        /// </summary>
        public IEnumerable<IDrawShape> Draw(IAtomDC dc, Single x, Single y, Single wd, List<TextHighlightRange> highlights)
        {
            var drawer = new ShapeDrawer();
            // A suppressed chunk yields no shapes but keeps its size for layout.
            if (_chunk.DrawSuppressed)
            {
                return drawer.GetShapeData();
            }

            float width = GetWidth();
            float height = GetHeight();
            TextFormatting format = _chunk.TextFormat ?? Content?.BaseTextFormat;

            // A fully transparent background adds no rectangle.
            if (format != null && format.BackgroundColor.A != 0)
            {
                drawer.DrawRect(new RectangleF(x, y, width, height), new Brush(format.BackgroundColor));
            }

            if (highlights != null && _chunk.OwningLine != null)
            {
                foreach (TextHighlightRange range in highlights)
                {
                    RectangleF? r = HighlightRect(range, x, y, height);
                    if (r.HasValue)
                    {
                        drawer.DrawRect(r.Value, new Brush(range.Color));
                    }
                }
            }

            string text = DisplayText;
            if (text.Length > 0 && format != null)
            {
                drawer.DrawText(text, new AtomFont(format.FontDescr), new RectangleF(x, y + SymbolHeight, width, height - SymbolHeight), format.TheColor);
            }
            else if (_chunk is ImageChunk || _chunk is AtomChunk)
            {
                // Images and atoms get a gray outline of their box.
                drawer.DrawRect(new RectangleF(x, y, width, height), new Pen(Color.Gray));
            }

            return drawer.GetShapeData();
        }

        /// <summary>
        /// The part of this chunk inside a highlighted range (both ends included), or null.
        /// </summary>
        private RectangleF? HighlightRect(TextHighlightRange range, float x, float y, float height)
        {
            if (range.Start == null || range.End == null)
            {
                return null;
            }

            var first = new TextPosition(_chunk, 0);
            var last = new TextPosition(_chunk, _chunk.LastIndex());
            // A range ending before this chunk's first character or starting after its last misses
            // it.
            if (range.End < first || range.Start > last)
            {
                return null;
            }

            // The band runs from the range's start, or 0 when it began earlier, to just after its
            // last character, or the chunk's end; e.g. in "hello" a range from index 1 onward
            // spans XFromIndex(1) to XFromIndex(5).
            int from = range.Start > first ? range.Start.InChunkIdx : 0;
            int to = range.End < last ? range.End.InChunkIdx + 1 : _chunk.LastIndex() + 1;
            // A chunk whose last index is 0 is highlighted across its whole width, from 0 to
            // GetWidth.
            float left = _chunk.LastIndex() > 0 ? XFromIndex(from) : 0;
            float right = _chunk.LastIndex() > 0 ? XFromIndex(to) : GetWidth();
            return new RectangleF(x + left, y, right - left, height);
        }
    }
}
