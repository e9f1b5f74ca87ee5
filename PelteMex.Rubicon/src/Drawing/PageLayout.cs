using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// Where the current page lies, and the design grid and rulers the front end draws over it.
    /// </summary>
    public class PageLayout
    {
        public PageLayout(AtomRect boundingBox, AtomRect screenRect)
        {
            BoundingBox = boundingBox;
            ScreenRect = screenRect;
        }

        public AtomRect BoundingBox { get; }
        public AtomRect ScreenRect { get; }

        public bool GridVisible { get; set; }
        public float GridSpacingX { get; set; }
        public float GridSpacingY { get; set; }
        public bool RulersVisible { get; set; }
        public UnitType RulerUnitType { get; set; }
    }
}
