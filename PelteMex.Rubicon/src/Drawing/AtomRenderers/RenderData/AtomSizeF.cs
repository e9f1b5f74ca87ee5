/*
 * Immutable width and height pair that converts implicitly from System.Drawing SizeF and Size, and
 * back to SizeF.
 */
namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    public struct AtomSizeF
    {
        public AtomSizeF(System.Drawing.SizeF sz)
        {
            Width = sz.Width;
            Height = sz.Height;
        }

        public AtomSizeF(float x, float y)
        {
            Width = x;
            Height =y;
        }

        public float Width { get; }
        public float Height { get; }

        public static implicit operator AtomSizeF(System.Drawing.SizeF point)
        {
            return new AtomSizeF(point);
        }

        /// <summary>
        /// Size reaches the SizeF constructor through System.Drawing's implicit Size-to-SizeF
        /// conversion, so integer sizes convert without loss.
        /// </summary>
        public static implicit operator AtomSizeF(System.Drawing.Size point)
        {
            return new AtomSizeF(point);
        }

        public static implicit operator System.Drawing.SizeF(AtomSizeF point)
        {
            return new System.Drawing.SizeF(point.Width, point.Height);
        }
    }
}
