using System.Drawing;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// The drawing context of a thumbnail: its surface is the area the atom covers at its own
    /// transform, so only that atom and what lies inside it is captured. Renderers treat it as
    /// a context the front end has shown nothing in, and keep none of their caches for it.
    /// </summary>
    public class AtomThumbnailDC : AtomDC
    {
        public AtomThumbnailDC(Atom.Atom atom, ITextMeasurementService textMeasurementService)
            : base(textMeasurementService)
        {
            RectangleF area = atom.LocalMatrix.TransformRect(new RectangleF(PointF.Empty, atom.Size));
            Resize(Size.Ceiling(new SizeF(area.Right, area.Bottom)));
        }
    }
}
