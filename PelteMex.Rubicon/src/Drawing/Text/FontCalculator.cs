/*
 * Supplies font metrics from the host's text measurement, with fixed fallbacks, and converts font
 * sizes from other units to points.
 */
using Common.Base.DataTypes;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing.Text
{
    /// <summary>
    /// Font metrics measured by the host (see TextRendering).
    /// </summary>
    public class FontCalculator : IFontCalculator
    {
        public const string DefaultFontName = "Arial";
        public const float DefaultPointSize = 12;

        public float GetHeight(FontDescr fontDescr)
        {
            // Measures "Ag" for a height covering capitals and descenders; with no answer from the
            // host, points become pixels at 96 per inch, e.g. 12 pt gives 16.
            return TextRendering.Service.MeasureText(new TextMeasureRequest("Ag", new AtomFont(fontDescr)))?.Height ?? fontDescr.PtSize * 4 / 3;
        }

        public FontDescr GetDefaultFont()
        {
            return new FontDescr(DefaultFontName, DefaultPointSize, AtomFontStyle.Regular);
        }

        /// <summary>
        /// The size in points of a size given in another unit (pixels at 96 per inch).
        /// </summary>
        public float GetPointSize(string familyName, float size, AtomFontStyle fontStyle, AtomGraphicsUnit graphicsUnit)
        {
            switch (graphicsUnit)
            {
                case AtomGraphicsUnit.Pixel:
                case AtomGraphicsUnit.Display:
                    // At 96 pixels per inch, 16 px gives 12 pt.
                    return size * 72 / 96;
                case AtomGraphicsUnit.Inch:
                    return size * 72;
                case AtomGraphicsUnit.Document:
                    // Document units are 1/300 inch, so 300 gives 72 points.
                    return size * 72 / 300;
                case AtomGraphicsUnit.Millimeter:
                    // 25.4 millimeters make an inch, so 25.4 gives 72 points.
                    return size * 72 / 25.4f;
                default:
                    // Points and every other unit come back unchanged.
                    return size;
            }
        }
    }
}
