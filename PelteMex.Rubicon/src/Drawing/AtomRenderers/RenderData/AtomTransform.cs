/*
 * Mutable holder for a translation and a per-axis scale; the constructor takes translation first
 * and scale second, while the properties are declared in the reverse order.
 */
namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    public class AtomTransform
    {
        public AtomTransform(float translateX, float translateY, float scaleX, float scaleY)
        {
            TranslateX = translateX;
            TranslateY = translateY;
            ScaleX = scaleX;
            ScaleY = scaleY;
        }

        public float ScaleY { get; set; }

        public float ScaleX { get; set; }

        public float TranslateY { get; set; }

        public float TranslateX { get; set; }
    }
}
