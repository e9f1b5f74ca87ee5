/*
 * Ties a selection frame to an atom: the frame rectangle is the atom's screen rect. Whether the
 * frame is drawn inside that rect comes from the atom's IsDesignSelectable capability. A null atom
 * yields an empty rectangle drawn outside. Update re-reads the atom's current rect and invalidates
 * on a display atom, so it is called after the atom moves or resizes.
 */
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    // Frame that is associated with an actual element on the screen.  Behaves in the same way
    // as a regular selection frame, but takes the information from an atom
    public class DesignSelection : SelectionFrame
    {
        protected PelteMex.Atom.Atom _atom;

        public DesignSelection(SelectionFrameStyle selectionFrameStyle, PelteMex.Atom.Atom atom)
            : base(selectionFrameStyle, atom != null ? atom.ScreenRect : new Rectangle(),
                atom != null ? atom.HasCapability(Capability.IsDesignSelectable) : false)
        {
            _atom = atom;
        }

        public PelteMex.Atom.Atom Atom
        {
            get { return _atom; }
        }

        public void Update(PelteMex.Atom.Atom displayAtom)
        {
            Update(displayAtom, this.SelectionFrameStyle);
        }

        public void Update(PelteMex.Atom.Atom displayAtom, SelectionFrameStyle selectionFrameStyle)
        {
            // Re-reading the screen rect here is what makes the frame follow its atom. The
            // invalidate then repaints the new outer rect on the display atom.
            Set(selectionFrameStyle, _atom != null ? _atom.ScreenRect : new Rectangle(),
                _atom != null ? _atom.HasCapability(Capability.IsDesignSelectable) : false);
            Invalidate(displayAtom);
        }
        public void Set(PelteMex.Atom.Atom atom)
        {
            Set(this.SelectionFrameStyle, atom, atom != null ? atom.HasCapability(Capability.IsDesignSelectable) : false);
        }
        public void Set(SelectionFrameStyle selectionFrameStyle, PelteMex.Atom.Atom atom,
            bool inside)
        {
            // The atom is stored before the base Set, so later Update calls read from the new
            // atom.
            _atom = atom;
            Set(selectionFrameStyle, atom != null ? atom.ScreenRect : new Rectangle(), inside);
        }
    }
}
