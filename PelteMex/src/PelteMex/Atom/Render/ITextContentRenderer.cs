/*
 * Draws text content into a rectangle, between optional start and end lines with highlight ranges,
 * yielding draw shapes. A separate resize path redraws one chunk, alongside
 * InitResizeDoubleBuffer.
 */
namespace PelteMex.Atom.Render;

using System.Collections.Generic;
using System.Drawing;
using PelteMex.Core;

public interface ITextContentRenderer
{
    IEnumerable<IDrawShape> Draw(IAtomDC dc, RectangleF iBounds, TextLine? startLine, TextLine? endLine, List<TextHighlightRange> highlights);

    IEnumerable<IDrawShape> DrawForResize(IAtomDC dc, RectangleF rect, RectangleF refreshRect, ContentChunk chunk);

    void InitResizeDoubleBuffer();
}
