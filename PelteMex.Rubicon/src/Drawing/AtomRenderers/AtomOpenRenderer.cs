/*
 * Draws an open atom and then its children. Drawing starts with the base drawing, and nothing more
 * happens if that returns None. Otherwise the children are drawn inside a client-space clip, with
 * the DC state saved before and restored after. An optional post-draw pass follows. Subclasses
 * change the clipping, the post-draw decision and the post-draw callback by overriding the virtual
 * hooks.
 */
using System.Collections.Generic;
using System.Linq;
using PelteMex.Atom;
using PelteMex.Core;
using AtomOpenChildMode = PelteMex.Atom.ApplicationMode;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public abstract class AtomOpenRenderer<TAtom> : AtomRendererBase<TAtom> where TAtom : AtomOpen
    {
        private readonly TAtom _atom;

        protected AtomOpenRenderer(TAtom atom)
            : base(atom)
        {
            _atom = atom;
        }

        protected virtual bool SetChildClipping(AtomDC dc)
        {
            return dc.SetClientSpace(_atom.LocalClientMatrix, _atom.ClientRect.Size);
        }

        protected virtual void PostDrawChildren(AtomDC dc)
        {
            // A hidden atom whose Mode is not None still gets the state save, the post-draw
            // clipping and the restore. OnPostDrawChildren itself runs only when QueryDoPostDraw
            // returns true.
            bool postDrawVisibleParent =
                (!_atom.Visible && _atom.Mode != AtomOpenChildMode.None);

            bool doPostDraw = QueryDoPostDraw();

            if (!doPostDraw && !postDrawVisibleParent)
                return;

            AtomDcState savedState = dc.GetState();

            SetPostDrawClipping(dc);

            if (doPostDraw)
                OnPostDrawChildren(dc);

            // Restoring here keeps the post-draw clipping from reaching the caller's DC.
            dc.SetState(savedState);

        }

        protected virtual bool QueryDoPostDraw()
        {
            return false;
        }

        protected virtual void SetPostDrawClipping(AtomDC dc)
        {
            SetClipping(dc);
        }

        protected virtual void OnPostDrawChildren(AtomDC dc)
        {

        }

        public override Atom.Atom.DrawResult Draw(AtomDC dc)
        {
            // The child list is materialized before base.Draw, so the children drawn are the ones
            // ChildrenForDrawing yielded at this point.
            List<Atom.Atom> childrenForDrawing = _atom.ChildrenForDrawing.ToList();

            Atom.Atom.DrawResult result = base.Draw(dc);

            if (result == Atom.Atom.DrawResult.None)
                return result;

            // A Sequencer layout goes on even with no children, so the clipping and
            // PostDrawChildren still run for it.
            if (childrenForDrawing.Count == 0 && _atom.LayoutType != AtomLayoutType.Sequencer)
                return result;

            // Adjust clipping region for child drawing.
            AtomDcState savedState = dc.GetState();

            SetChildClipping(dc);

            // Only Partial is passed up; a None from the children leaves the base result as it
            // was.
            if (DrawChildren(childrenForDrawing, dc) == Atom.Atom.DrawResult.Partial)
                result = Atom.Atom.DrawResult.Partial;

            dc.SetState(savedState);

            // This runs after the restore, so post-drawing starts from the parent's state, not the
            // child clip.
            PostDrawChildren(dc);

            return result;
        }

        protected virtual Atom.Atom.DrawResult DrawChildren(List<Atom.Atom> children, AtomDC dc)
        {
            // The result stays None unless some child returns Partial, and every child is drawn
            // either way. Draw uses this value only to upgrade its own result to Partial.
            Atom.Atom.DrawResult result = Atom.Atom.DrawResult.None;

            for (int index = 0; index < children.Count; ++index)
            {
                var child = children[index];

                if (child.Draw(dc) == Atom.Atom.DrawResult.Partial)
                    result = Atom.Atom.DrawResult.Partial;
            }

            return result;
        }

    }
}
