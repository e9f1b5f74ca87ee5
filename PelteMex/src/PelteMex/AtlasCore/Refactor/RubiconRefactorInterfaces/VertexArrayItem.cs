/*
 * A settable point of a freeform outline; VertexArray.Normalize shifts X and Y in place, so every
 * holder of an item sees the change.
 */
namespace PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// One point of a freeform outline.
    /// </summary>
    public class VertexArrayItem
    {
        public VertexArrayItem(float x, float y, AtomPathPointType pointType)
        {
            X = x;
            Y = y;
            PointType = pointType;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public AtomPathPointType PointType { get; set; }
    }
}
