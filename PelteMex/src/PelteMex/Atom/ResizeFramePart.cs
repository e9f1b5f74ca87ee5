using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
    /// <summary>
    /// One handle or edge of the frame drawn round a chunk being resized.
    /// </summary>
    public class ResizeFramePart
    {
        public RectangleF Rect;
        public ResizeFramePartType PartType;

        public ResizeFramePart(RectangleF rect, ResizeFramePartType partType)
        {
            Rect = rect;
            PartType = partType;
        }

        /// <summary>
        /// The cursor shown over the part: diagonal at the corners, straight at the middles.
        /// </summary>
        public AtomCursor CursorOf
        {
            get
            {
                switch (PartType)
                {
                    case ResizeFramePartType.UpperLeft:
                    case ResizeFramePartType.LowerRight:
                        return AtomCursors.SizeNWSE;
                    case ResizeFramePartType.UpperRight:
                    case ResizeFramePartType.LowerLeft:
                        return AtomCursors.SizeNESW;
                    case ResizeFramePartType.UpperMiddle:
                    case ResizeFramePartType.LowerMiddle:
                        return AtomCursors.SizeNS;
                    case ResizeFramePartType.MiddleLeft:
                    case ResizeFramePartType.MiddleRight:
                        return AtomCursors.SizeWE;
                    default:
                        return AtomCursors.Arrow;
                }
            }
        }
    }
}
