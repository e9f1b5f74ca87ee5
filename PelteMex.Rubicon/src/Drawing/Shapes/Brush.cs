using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Fill description: a solid color, or with a gradient set, a blend from Color to
    /// GradientColor across Rect.
    /// </summary>
    public class Brush
    {
        public Brush()
        {
        }

        public Brush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
        public ThemeGradient Gradient { get; set; }
        public Color GradientColor { get; set; }
        public AtomRect Rect { get; set; }
    }
}
