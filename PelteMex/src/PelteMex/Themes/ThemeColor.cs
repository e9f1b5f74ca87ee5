using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Themes
{
    /// <summary>
    /// A named colour of a theme's palette with its lighter and darker shades. Shade 0 is the colour
    /// itself; shade n is Variations[n-1].
    /// </summary>
    public class ThemeColor
    {
        public class Variation
        {
            public int PercChange;
            public Color Color;

            public Variation(Color baseColor, int percChange)
            {
                PercChange = percChange;
                Color = Shade(baseColor, percChange);
            }
        }

        static readonly int[] StandardShades = { 80, 60, 40, 20, -20, -40, -60, -80 };

        string _name;
        Color _color;
        List<Variation> _variations = new List<Variation>();

        public ThemeColor(string name, Color color)
        {
            _name = name;
            _color = color;
            foreach (int perc in StandardShades)
                _variations.Add(new Variation(color, perc));
        }

        public string Name
        {
            get { return _name; }
        }

        public Color Color
        {
            get { return _color; }
        }

        public List<Variation> Variations
        {
            get { return _variations; }
        }

        /// <summary>
        /// A shade outside the list gives the colour itself.
        /// </summary>
        public Color this[int shade]
        {
            get
            {
                if (shade <= 0 || shade > _variations.Count)
                    return _color;
                return _variations[shade - 1].Color;
            }
        }

        /// <summary>
        /// A positive change moves each channel that share of the way to white, a negative one that
        /// share of the way to black; alpha is kept.
        /// </summary>
        public static Color Shade(Color color, int percChange)
        {
            Func<int, int> shade = c => percChange > 0
                ? c + (255 - c) * percChange / 100
                : c * (100 + percChange) / 100;
            return Color.FromArgb(color.A, shade(color.R), shade(color.G), shade(color.B));
        }
    }
}
