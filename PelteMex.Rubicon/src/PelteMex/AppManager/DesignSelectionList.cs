/*
 * Keeps design selection frames in selection order and looks them up by atom reference with a
 * linear scan. Add ignores null atoms but does not check for duplicates, so one atom can hold two
 * frames. Remove, Contains and Find act on the first match. Update and Invalidate fan out to every
 * frame against one display atom.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    public class DesignSelectionList : List<DesignSelection>
    {
        private bool _hidden = false;

        public DesignSelection Add(SelectionFrameStyle style, PelteMex.Atom.Atom atom)
        {
            if (atom == null)
                return null;

            this.Add(new DesignSelection(style, atom));
            return this[this.Count - 1];
        }

        public bool Remove(PelteMex.Atom.Atom atom)
        {
            DesignSelection frame = Find(atom);
            if (frame == null) return false;

            return this.Remove(frame);
        }

        public void Show(PelteMex.Atom.Atom displayAtom, bool show)
        {
            // Records the hidden state and invalidates each frame so the display repaints.
            _hidden = !show; Invalidate(displayAtom);
        }

        public bool Contains(PelteMex.Atom.Atom atom)
        {
            if (Find(atom) == null)
                return false;
            else
                return true;
        }

        public DesignSelection Find(PelteMex.Atom.Atom atom)
        {
            for (int i = 0; i < Count; ++i)
            {
                DesignSelection selection = this[i];
                if (selection.Atom == atom) return selection;
            }

            return null;
        }

        /// <summary>
        /// Returns the first frame in list order whose hit test succeeds. A frame reports a hit
        /// anywhere in its outer rect, so earlier frames win where frames overlap. Mode then
        /// carries that frame's resize handle.
        /// </summary>
        public DesignSelection HitTest(Point p, ref ResizeMode mode)
        {
            for (int i = 0; i < Count; ++i)
            {
                DesignSelection selection = this[i];
                if (selection.HitTest(p, ref mode))
                    return selection;
            }

            return null;
        }

        public void Update(PelteMex.Atom.Atom displayAtom)
        {
            for (int i = 0; i < Count; ++i)
            {
                this[i].Update(displayAtom);
            }
        }
        public void Invalidate(PelteMex.Atom.Atom displayAtom)
        {
            for (int i = 0; i < Count; ++i)
            {
                this[i].Invalidate(displayAtom);
            }
        }

        public Atom.Atom[] ToAtomArray()
        {
            Atom.Atom[] atoms = new Atom.Atom[this.Count];
            for (int i = 0; i < this.Count; i++)
            {
                atoms[i] = this[i].Atom;
            }
            return atoms;
        }
    }
}
