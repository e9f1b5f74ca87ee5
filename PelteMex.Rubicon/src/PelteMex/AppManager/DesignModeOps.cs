/*
 * Aligns the design mode's selected atoms and pairs atom points with an intersection flag. Execute
 * chooses a strategy from the alignment type. Grid types snap every selected atom's position, size
 * or both. Any other type aligns a lone atom inside its parent's client area, or aligns several
 * atoms to the first one. After a successful change the owner refreshes its selections, clears the
 * coordinate text and marks the selections dirty.
 */
using System;
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing;

namespace PelteMex.AppManager
{
    //=================================================================================
    #region Alignment

    public class AlignmentOp : Op
    {
        /// <summary>
        /// The alignment kind is fixed at construction. It picks both the Execute branch and the
        /// edge or center each helper moves.
        /// </summary>
        protected AlignmentType _type;

        //-------------------------------------------------------------------------
        public AlignmentOp(DesignMode owner, AlignmentType type) : base(owner)
        {
            _type = type;
        }
        //-------------------------------------------------------------------------
        public override string Name { get { return "Align " + _type.ToString(); } }
        //-------------------------------------------------------------------------
        public override OpResult Execute()
        {
            if (_owner == null)
                return OpResult.Not_Done;

            int selectionCount = _owner.SelectionList.Count;
            bool aligned = false;
            if (_type == AlignmentType.Grid)
                aligned = AlignToGrid(true, false);
            else if (_type == AlignmentType.GridSize) //size only
                aligned = AlignToGrid(false, true);
            else if (_type == AlignmentType.GridSizeAndPos) //both
                aligned = AlignToGrid(true, true);
            else {
                // Only non-grid types need a selection. The grid branches run even on an empty
                // list, where the loop does nothing and still reports Done.
                if (selectionCount <= 0)
                    return OpResult.Not_Done;

                if (selectionCount == 1)
                    aligned = AlignSingle();
                else
                    aligned = AlignMultiple();
            }

            // The owner is refreshed only after a change. A false result leaves selection state
            // untouched and returns Not_Done.
            if (aligned) {
                _owner.SelectionsUpdate();
                _owner.SetCoordinateText(null);
                _owner.MakeSelectionsDirty();
            }

            if (!aligned)
                return OpResult.Not_Done;
            return OpResult.Done;
        }
        //-------------------------------------------------------------------------
        protected bool AlignSingle()
        {
            // Coordinates here are in the parent's client space, so 0 is the parent's left or top
            // edge. With parent width 100 and atom width 30, Right gives X 70 and HCenter gives 35
            // (integer division). An atom without a parent is not moved and Execute reports
            // Not_Done.
            PelteMex.Atom.Atom a = _owner.SelectionList[0].Atom;
            if (a.Parent == null)
                return false;

            Rectangle r = a.BoundingBox;

            if (_type == AlignmentType.Left) r.X = 0;
            else if (_type == AlignmentType.Right)
                r.X = ((PelteMex.Atom.Atom)a.Parent).ClientRect.Width - r.Width;
            else if (_type == AlignmentType.HCenter)
                r.X = (((PelteMex.Atom.Atom)a.Parent).ClientRect.Width - r.Width) / 2;
            else if (_type == AlignmentType.Top) r.Y = 0;
            else if (_type == AlignmentType.Bottom)
                r.Y = ((PelteMex.Atom.Atom)a.Parent).ClientRect.Height - r.Height;
            else if (_type == AlignmentType.VCenter)
                r.Y = (((PelteMex.Atom.Atom)a.Parent).ClientRect.Height - r.Height) / 2;
            else if (_type == AlignmentType.Center) {
                r.X = (((PelteMex.Atom.Atom)a.Parent).ClientRect.Width - r.Width) / 2;
                r.Y = (((PelteMex.Atom.Atom)a.Parent).ClientRect.Height - r.Height) / 2;
            }

            //alignment coordinates must be in our parent's space
            a.BoundingBox = r;
            return true;
        }
        //-------------------------------------------------------------------------
        protected bool AlignMultiple()
        {
            int val = 0, val2 = 0;
            PelteMex.Atom.Atom a;

            //calculate our bounds
            a = _owner.SelectionList[0].Atom;
            // The first selected atom is the reference and is never moved; its screen rect sets
            // the target. Right and Bottom store the edge negated, and the loop recovers it as
            // -val. With Right 120 and a width of 40, X becomes 120 - 40 = 80.
            Rectangle r = a.ScreenRect;
            if (_type == AlignmentType.Left) val = r.X;
            else if (_type == AlignmentType.Right) val = -r.Right;
            else if (_type == AlignmentType.HCenter) val = r.X + r.Width / 2;
            else if (_type == AlignmentType.Top) val = r.Y;
            else if (_type == AlignmentType.Bottom) val = -r.Bottom;
            else if (_type == AlignmentType.VCenter) val = r.Y + r.Height / 2;
            else if (_type == AlignmentType.Center)
            {
                val = r.X + r.Width / 2;
                val2 = r.Y + r.Height / 2;
            }

            //calculate positions
            for (int i = 1; i < _owner.SelectionList.Count; ++i) {
                a = _owner.SelectionList[i].Atom;
                // Atoms without a parent are skipped, and the op still reports success.
                if (a.Parent == null)
                    continue;

                //in screen space
                r = a.ScreenRect;
                Rectangle pr = ((PelteMex.Atom.Atom)a.Parent).ClientRect;

                Point delta = new Point();
                if (_type == AlignmentType.Left) r.X = val - delta.X;
                else if (_type == AlignmentType.Right) r.X = -val - r.Width - delta.X;
                else if (_type == AlignmentType.HCenter) r.X = val - r.Width / 2 - delta.X;
                else if (_type == AlignmentType.Top) r.Y = val - delta.Y;
                else if (_type == AlignmentType.Bottom) r.Y = -val - r.Height - delta.Y;
                else if (_type == AlignmentType.VCenter) r.Y = val - r.Height / 2 - delta.Y;
                else if (_type == AlignmentType.Center)
                  {
                    r.X = val - r.Width / 2 - delta.X;
                    r.Y = val2 - r.Height / 2 - delta.Y;
                }

                ((PelteMex.Atom.Atom)a.Parent).ScreenToClient(ref r);
                //check our bounds
                PelteMex.Atom.Atom.ValidateBoundingBox(ref r, pr);
                a.BoundingBox = r;
            }
            return true;
        }
        //-------------------------------------------------------------------------
        protected bool AlignToGrid(bool doPos, bool doSize)
        {
            // Snapping rounds to the nearest multiple of the grid size by adding half a cell
            // before integer division. With grid 10, screen X 23 gives (28/10)*10 = 20, and X 27
            // gives 30.
            int gs = _owner.DesignMngr.GridSize;
            int gsh = gs / 2;
            int dx, dy, newx, newy;
            Rectangle screenr, r;

            for (int i = 0; i < _owner.SelectionList.Count; ++i) {
                PelteMex.Atom.Atom a = _owner.SelectionList[i].Atom;
                screenr = a.ScreenRect;
                r = a.BoundingBox;

                if (doPos) {
                    newx = ((screenr.X + gsh) / gs) * gs;
                    newy = ((screenr.Y + gsh) / gs) * gs;
                    // The snap is measured in screen space but applied as an offset to the
                    // parent-space bounding box. The atom therefore lands on a screen grid line
                    // whatever its parent's origin; X 23 moves by -3.
                    dx = newx - screenr.X;
                    dy = newy - screenr.Y;
                    r.X += dx;
                    r.Y += dy;
                }
                if (doSize) {
                    // Size snaps the same way from the screen size, so width 34 on a grid of 10
                    // becomes 30.
                    r.Width = ((screenr.Width + gsh) / gs) * gs;
                    r.Height = ((screenr.Height + gsh) / gs) * gs;
                }
                a.BoundingBox = r;
            }
            return true;
        }
    }
    #endregion

    //=================================================================================
    #region Array
    public class ArrayOpItem
    {
        public AtomPoint Point { get; set; }
        public bool Intersects { get; set; }

        /// <summary>
        /// Pairs an atom point with a flag recording whether it intersects. Both values are set
        /// here and remain writable.
        /// </summary>
        public ArrayOpItem(AtomPoint p, bool intersects)
        {
            this.Point = p;
            this.Intersects = intersects;
        }
    }
    #endregion
}
