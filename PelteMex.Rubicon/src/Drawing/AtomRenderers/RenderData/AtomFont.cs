/*
 * Defines the renderer's font and point value types. AtomFont stores a family, a pixel size and a
 * style. Every constructor funnels into the three-argument one, which maps the family name through
 * FontMapHelper and floors the size to a whole pixel. Fonts compare by value, with a small
 * tolerance on size. AtomPoint and AtomPointF are immutable pairs that convert implicitly to and
 * from the System.Drawing point types.
 */
using System;
using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    public class AtomFont : IEquatable<AtomFont>
    {
        public AtomFont()
        {
        }

        /// <summary>
        /// Converts points to pixels at 4/3 before flooring: 12 pt gives 16 px, and 10 pt gives
        /// 13.33 and then 13. The arithmetic runs in decimal so that a whole result reaches
        /// Math.Floor exactly, not as a float a hair below it.
        /// </summary>
        public AtomFont(FontDescr fontDescr) : this(fontDescr.Name, (float)((decimal)fontDescr.PtSize * 4m / 3m), fontDescr.Style)
        {
        }

        /// <summary>
        /// Copies through the main constructor, so the family is looked up in the font map again;
        /// an already mapped name such as ComicSans is not a key and passes through unchanged.
        /// </summary>
        public AtomFont(AtomFont font) : this(font.Family, font.Size, font.Style)
        {
        }

        public AtomFont(string family, float size, Common.Base.DataTypes.AtomFontStyle style)
        {
            Family = FontMapHelper.GetFont(family);
            Style = style;
            // Sizes are whole pixels after construction; the Size setter does not floor, so later
            // assignments can hold fractions.
            Size = (float)Math.Floor(size);
        }

        public string Family { get; set; }
        public float Size { get; set; }
        public Common.Base.DataTypes.AtomFontStyle Style { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as AtomFont);
        }

        public bool Equals(AtomFont other)
        {
            // Family comparison is ordinal and case-sensitive; sizes count as equal when they
            // differ by less than 0.0001.
            return other != null &&
                   Family == other.Family &&
                   Math.Abs(Size - other.Size) < 0.0001f &&
                   Style == other.Style;
        }

        public override int GetHashCode()
        {
            var hashCode = -270970197;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Family);
            // Size is scaled to hundredths and truncated to an int, so 16.004 and 16.0 both
            // contribute 1600.
            hashCode = hashCode * -1521134295 + ((int)(Size * 100)).GetHashCode();
            hashCode = hashCode * -1521134295 + Style.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return string.Format("AtomFont: {0}, {1}, {2}", Family, Size, Style);
        }

        /// <summary>
        /// Converting to FontDescr turns the pixel size back into points (3/4), and converting back
        /// treats it as points, so a round trip keeps the size.
        /// </summary>
        public static implicit operator FontDescr(AtomFont atomFont)
        {
            return new FontDescr(atomFont.Family, atomFont.Size * 0.75f, atomFont.Style);
        }

        public static implicit operator AtomFont(FontDescr fontDesc)
        {
            return new AtomFont(fontDesc);
        }
    }

    /// <summary>
    /// Immutable integer point that converts implicitly to and from System.Drawing.Point.
    /// </summary>
    public struct AtomPoint
    {
        public AtomPoint(System.Drawing.Point pt)
        {
            X = pt.X;
            Y = pt.Y;
        }

        public AtomPoint(int x, int y)
        {
            X = x;
            Y =y;
        }

        public int X { get; }
        public int Y { get; }

        public static implicit operator AtomPoint(System.Drawing.Point point)
        {
            return new AtomPoint(point);
        }

        public static implicit operator System.Drawing.Point(AtomPoint point)
        {
            return new System.Drawing.Point(point.X, point.Y);
        }
    }

    public struct AtomPointF
    {
        public AtomPointF(System.Drawing.PointF pt)
        {
            X = pt.X;
            Y = pt.Y;
        }

        public AtomPointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }

        public static implicit operator AtomPointF(System.Drawing.PointF point)
        {
            return new AtomPointF(point);
        }

        /// <summary>
        /// Relies on System.Drawing's implicit Point-to-PointF conversion to reach the PointF
        /// constructor.
        /// </summary>
        public static implicit operator AtomPointF(System.Drawing.Point point)
        {
            return new AtomPointF(point);
        }

        public static implicit operator System.Drawing.PointF(AtomPointF point)
        {
            return new System.Drawing.PointF(point.X, point.Y);
        }
    }
}
