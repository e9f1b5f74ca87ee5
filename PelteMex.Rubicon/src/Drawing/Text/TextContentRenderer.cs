using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.Text
{
    /// <summary>
    /// Lays a text content's lines out as shapes: each line placed by its paragraph's
    /// justification, its chunks on a common baseline, lines apart by their height and leading,
    /// the first line of a bulleted paragraph with its bullet.
    /// </summary>
    public class TextContentRenderer : ITextContentRenderer
    {
        private readonly TextContent _content;

        public TextContentRenderer(TextContent content)
        {
            _content = content;
        }

        public IEnumerable<IDrawShape> Draw(IAtomDC dc, RectangleF iBounds, TextLine startLine, TextLine endLine, List<TextHighlightRange> highlights)
        {
            var shapes = new List<IDrawShape>();
            float y = iBounds.Y + _content.GetTopYOffset();

            for (TextLine line = startLine; line != null; line = _content.NextLine(line))
            {
                if (y > iBounds.Bottom)
                {
                    break;
                }

                DrawLine(dc, line, iBounds.X, y, highlights, shapes);
                y += LineHeight(line);

                if (line == endLine)
                {
                    break;
                }
            }

            if (_content.WraparoundChunks != null && startLine != null)
            {
                float top = _content.GlobalYOfLine(startLine);
                foreach (WraparoundChunk wac in _content.WraparoundChunks)
                {
                    shapes.AddRange(wac.Chunk.Renderer.Draw(dc, iBounds.X + wac.X, iBounds.Y + wac.Y - top, wac.Right - wac.X, highlights));
                }
            }

            return shapes;
        }

        private void DrawLine(IAtomDC dc, TextLine line, float left, float y, List<TextHighlightRange> highlights, List<IDrawShape> shapes)
        {
            Paragraph para = line.OwningParagraph;
            float x = left + para.CalculateLineX(line);

            float ascent = 0;
            foreach (ContentChunk chunk in line.Chunks)
            {
                float desc;
                ascent = Math.Max(ascent, chunk.GetHeight(out desc) - desc);
            }

            if (para.Formatting.HasBullet && line == para.GetFirstLine() && line.Chunks.Count > 0)
            {
                TextFormatting format = line.Chunks[0].TextFormat ?? _content.BaseTextFormat;
                var drawer = new ShapeDrawer();
                drawer.DrawText(para.Formatting.BulletChar.ToString(), new AtomFont(format.FontDescr),
                    new RectangleF(x - _content.HorzTabSize, y, _content.HorzTabSize, line.GetHeight()), format.TheColor);
                shapes.AddRange(drawer.GetShapeData());
            }

            foreach (ContentChunk chunk in line.Chunks)
            {
                float desc;
                float chunkAscent = chunk.GetHeight(out desc) - desc;
                float width = chunk.GetWidth();
                shapes.AddRange(chunk.Renderer.Draw(dc, x, y + ascent - chunkAscent, width, highlights));
                x += width;
            }
        }

        /// <summary>
        /// A line's height with the leading after it: paragraph leading after a paragraph's last
        /// line, line leading after the others.
        /// </summary>
        private static float LineHeight(TextLine line)
        {
            Paragraph para = line.OwningParagraph;
            return line.GetHeight() + (line == para.GetLastLine() ? para.Formatting.ParaLeading : para.Formatting.LineLeading);
        }

        /// <summary>
        /// The text with the resize frame's parts round rect, the chunk's size while it is dragged.
        /// </summary>
        public IEnumerable<IDrawShape> DrawForResize(IAtomDC dc, RectangleF rect, RectangleF refreshRect, ContentChunk chunk)
        {
            var shapes = new List<IDrawShape>(Draw(dc, new RectangleF(0, 0, _content.MaxWidth, _content.MaxHeight),
                _content.GetFirstLine(), null, null));
            var drawer = new ShapeDrawer();
            drawer.DrawRect(rect, new Pen(Color.Black));
            foreach (ResizeFramePart part in _content.GetResizeFrameParts(rect))
            {
                if (part.PartType != ResizeFramePartType.Intermediate)
                {
                    drawer.DrawRect(part.Rect, new Pen(Color.Black), new Brush(Color.White));
                }
            }
            shapes.AddRange(drawer.GetShapeData());
            return shapes;
        }

        /// <summary>
        /// Shapes are made afresh on every draw, so there is no buffer to fill.
        /// </summary>
        public void InitResizeDoubleBuffer()
        {
        }
    }
}
