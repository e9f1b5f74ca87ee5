using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// An atom being dragged and where it now stands on the page, in screen coordinates.
    /// </summary>
    public class MoveItem
    {
        public MoveItem(Atom.Atom atom, RectangleF curPageScreenRect)
        {
            Atom = atom;
            CurPageScreenRect = curPageScreenRect;
        }

        public Atom.Atom Atom { get; }
        public RectangleF CurPageScreenRect { get; set; }
    }
}
