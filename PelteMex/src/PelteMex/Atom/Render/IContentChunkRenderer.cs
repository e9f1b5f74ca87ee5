namespace PelteMex.Atom.Render;

using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Core;

/// <summary>
/// Measures and draws one run of text content.
/// </summary>
public interface IContentChunkRenderer
{
    IEnumerable<IDrawShape> Draw(IAtomDC dc, Single x, Single y, Single wd, List<TextHighlightRange>? highlights);
    IEnumerable<IDrawShape> DrawTo(IAtomDC dc, RectangleF rect);

    Single GetHeight();
    Single GetHeight(out Single desc);

    Single GetWidth();

    // GetWidth (overriden) returns the content offset + content width +
    //  content end offset. This version only returns content width.
    Single GetLocalWidth();

    // Measure text with the given font; do not break text into tokens

    Single MeasureDisplayStringWidth(IAtomDC? dc, string? text, FontDescr fontDescr);

    // Splits text at text that can break at maxWidth
    int SplitAt(IAtomDC? dc, string? text, FontDescr fontDescr, Single maxWidth);

    // Splits text to maxWidth exactly
    int SplitAtExact(IAtomDC? dc, string? text, FontDescr fontDescr, Single maxWidth);

    void InvalidateCache();
    /// <summary>
    /// IndexFromX and XFromIndex convert between a local x offset and a character index.
    /// </summary>
    int IndexFromX(float x);
    float XFromIndex(int idx);
}
