using System.Globalization;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// Justification, indentation, leading and bullet of a paragraph.
    /// </summary>
    public class ParaFormatting
    {
        public float LineLeading;
        public float ParaLeading;
        public HorizontalJust HorzJust;
        public float Indentation;
        public char BulletChar;

        public bool HasBullet => BulletChar != '\0';

        public ParaFormatting(float lineLeading, float paraLeading, HorizontalJust hJust, float indentation)
        {
            LineLeading = lineLeading;
            ParaLeading = paraLeading;
            HorzJust = hJust;
            Indentation = indentation;
        }

        public ParaFormatting(float lineLeading, float paraLeading, HorizontalJust hJust) : this(lineLeading, paraLeading, hJust, 0)
        {
        }

        public ParaFormatting(ParaFormatting format) : this(format.LineLeading, format.ParaLeading, format.HorzJust, format.Indentation)
        {
            BulletChar = format.BulletChar;
        }

        /// <summary>
        /// The paragraph tag with every value, e.g. {:p just=left indent=0 linelead=1 paralead=10}.
        /// </summary>
        public string GetMarkup()
        {
            string markup = "{:p just=" + HorzJust.ToString().ToLowerInvariant() +
                " indent=" + Number(Indentation) + " linelead=" + Number(LineLeading) + " paralead=" + Number(ParaLeading);
            if (HasBullet)
            {
                markup += " bullet=" + ((int)BulletChar).ToString(CultureInfo.InvariantCulture);
            }
            return markup + "}";
        }

        /// <summary>
        /// A bare paragraph tag: the paragraph keeps the format of the one before it.
        /// </summary>
        public string GetParagraphMarker()
        {
            return "{:p}";
        }

        private static string Number(float value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
