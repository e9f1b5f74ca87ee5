/*
 * Represents an embedded picture as one chunk that holds a symbol reference and a size. It writes
 * itself to markup as an image tag and can be resized, after which its renderer cache is dropped.
 */
using PelteMex.LWData;

namespace PelteMex.Atom
{
    /// <summary>
    /// A picture in the text, at a size that can be dragged.
    /// </summary>
    public class ImageChunk : ContentChunk
    {
        public SymbolReference SymbolRef { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public ImageChunk(TextLine line, TextFormatting format, SpeechStyle style, SymbolReference symbolRef, int wd, int hgt)
            : base(line, format, style)
        {
            SymbolRef = symbolRef;
            Width = wd;
            Height = hgt;
        }

        public static string EncodeMarkup(SymbolReference symbolRef, int wd, int hgt)
        {
            // For width 120 and height 80, this gives an image tag ending in width=120 height=80},
            // with the symbol's identifier in quotes.
            return "{:image symbol='" + TextContent.EmbeddableLabel(symbolRef?.MarkupIdentifier) + "' width=" + wd + " height=" + hgt + "}";
        }

        public override ContentChunk DeepCopyOf()
        {
            // A null format stays null instead of being copied.
            return new ImageChunk(_parentTextLine, _format == null ? null : new TextFormatting(_format), SpeechStyle.Copy(_speechStyle),
                SymbolRef?.Clone(), Width, Height);
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            // pos1 and pos2 are ignored: the picture is one position and is always written whole.
            return (includeFormatting && _format != null ? _format.GetMarkup(prevFormat) : "") + EncodeMarkup(SymbolRef, Width, Height);
        }

        public override bool IsSelectable()
        {
            return true;
        }

        public override bool CanResize()
        {
            return true;
        }

        public override void Resize(float wd, float hgt)
        {
            // The cast truncates toward zero, so a drag to 120.7 by 80.9 stores 120 by 80. The
            // cache is then invalidated so the renderer measures the new size.
            Width = (int)wd;
            Height = (int)hgt;
            InvalidateCache();
        }
    }
}
