using System;
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    //=============================================================================
    // A drawable frame meant to encompass one or more AtomsX. It contains borders and
    // resize handles.
    public class SelectionFrame
    {
        #region Members
        /// <summary>
        /// Frame border thickness in pixels; the inner and outer rects differ by this on every
        /// side, and handle positions are offset by it.
        /// </summary>
        protected const int _frameWidth = 7;
        protected Rectangle _rectOutter;
        protected Rectangle _rectInner;
        protected Rectangle[] _rectResize;
        protected int _numRects = 0;
        #endregion

        #region Properties
        public SelectionFrameStyle SelectionFrameStyle { get; protected set; }
        public SelectionFrameCaps SelectionFrameCaps { get; protected set; }
        public bool Inside { get; protected set; }
        public Rectangle Rect
        {
            // When the frame is drawn outside the element the element's own rect is the inner one;
            // when drawn inside, the outer one is the element's rect.
            get { return (!Inside ? _rectInner : _rectOutter); }
        }
        #endregion

        #region Accessor methods
        //-------------------------------------------------------------------------
        // Tell the selection frame what to select and what selectionFrameStyle to use
        public void Set(Rectangle rect)
        {
            Set(SelectionFrameStyle, rect, Inside);
        }
        //-------------------------------------------------------------------------
        public void Set(Rectangle rect, bool bInside)
        {
            Set(SelectionFrameStyle, rect, bInside);
        }
        //-------------------------------------------------------------------------
        public void Set(SelectionFrameStyle selectionFrameStyle, Rectangle rect)
        {
            Set(selectionFrameStyle, rect, false);
        }
        //-------------------------------------------------------------------------
        public void Set(SelectionFrameStyle selectionFrameStyle, Rectangle rect, bool bInside)
        {
            // Both rects start as the given rect and only one is then moved by the frame width, so
            // the element's rect is kept exactly on one of them.
            _rectInner = rect;
            _rectOutter = _rectInner;

            this.Inside = bInside;
            // Inside shrinks the inner rect by 7 on each side (a 100x50 rect gives 86x36); outside
            // grows the outer rect by 7 (giving 114x64).
            if (this.Inside)
                _rectInner.Inflate(-_frameWidth, -_frameWidth);
            else
                _rectOutter.Inflate(_frameWidth, _frameWidth);

            this.Set(selectionFrameStyle);
        }
        //-------------------------------------------------------------------------
        public void Set(SelectionFrameStyle selectionFrameStyle)
        {
            //set the SelectionFrameStyle
            this.SelectionFrameStyle = selectionFrameStyle;
            //clear the SelectionFrame capabilities
            this.SelectionFrameCaps = SelectionFrameCaps.None;
            // Capabilities and handle count are rebuilt from scratch on every call, so a style
            // change never leaves stale handles.
            _numRects = 0;

            //now, check for NS and EW capability
            //pad a tad to make sure Hot Areas are respected
            if (_rectInner.Width > _frameWidth * 2) this.AddCapabilities(SelectionFrameCaps.HasNS);
            if (_rectInner.Height > _frameWidth * 2) this.AddCapabilities(SelectionFrameCaps.HasEW);
            //test for selection and resize style
            if (this.IsSelectionStyle) this.AddCapabilities(SelectionFrameCaps.IsSelection);
            if (this.IsResizeStyle) this.AddCapabilities(SelectionFrameCaps.IsResize);

            // Handle order is fixed: four corners (NW, NE, SW, SE), then N and S if present, then
            // E and W; HitTest maps indices to modes in this same order.
            if (this.HasCapability(SelectionFrameCaps.IsResize))
            {
                //4 corner ResizeModes
                _numRects = 4;
                //2 side ResizeModes
                if (this.HasCapability(SelectionFrameCaps.HasNS)) _numRects += 2;
                if (this.HasCapability(SelectionFrameCaps.HasEW)) _numRects += 2;
                // _rectResize is only reallocated for resize styles; for other styles the previous
                // array is left in place but _numRects is zero, so HitTest ignores it.
                _rectResize = new Rectangle[_numRects];
                // Handles are 6 pixels square, one less than the frame width, so each fits inside
                // the border.
                int len = 6;
                int index = 0;
                _rectResize[index++] = new Rectangle(_rectOutter.Left, _rectOutter.Top, len, len);
                _rectResize[index++] = new Rectangle(_rectOutter.Right - _frameWidth, _rectOutter.Top, len, len);
                _rectResize[index++] = new Rectangle(_rectOutter.Left, _rectOutter.Bottom - _frameWidth, len, len);
                _rectResize[index++] = new Rectangle(_rectOutter.Right - _frameWidth, _rectOutter.Bottom - _frameWidth, len, len);
                if (this.HasCapability(SelectionFrameCaps.HasNS))
                {
                    // Midpoint handle: for an outer width of 114 the left edge sits at Left + (114
                    // - 7) / 2 = Left + 53.
                    _rectResize[index++] = new Rectangle(_rectOutter.Left + (_rectOutter.Width - _frameWidth) / 2, _rectOutter.Top, len, len);
                    _rectResize[index++] = new Rectangle(_rectOutter.Left + (_rectOutter.Width - _frameWidth) / 2, _rectOutter.Bottom - _frameWidth, len, len);
                }
                if (this.HasCapability(SelectionFrameCaps.HasEW))
                {
                    _rectResize[index++] = new Rectangle(_rectOutter.Right - _frameWidth, _rectOutter.Top + (_rectOutter.Height - _frameWidth) / 2, len, len);
                    _rectResize[index++] = new Rectangle(_rectOutter.Left, _rectOutter.Top + (_rectOutter.Height - _frameWidth) / 2, len, len);
                }
            }
        }
        #endregion

        #region Alt Constructors
        //-------------------------------------------------------------------------
        public SelectionFrame(SelectionFrameStyle selectionFrameStyle, Rectangle rect)
        {
            this.Set(selectionFrameStyle, rect);
        }
        //-------------------------------------------------------------------------
        public SelectionFrame(SelectionFrameStyle selectionFrameStyle, Rectangle rect, bool bInside)
        {
            this.Set(selectionFrameStyle, rect, bInside);
        }
        #endregion

        #region Helpers
        //-------------------------------------------------------------------------
        // Returns whether the frame is a first or regular selection frame
        public bool IsSelectionStyle
        {
            // FirstSelection and Selection styles, with or without resize.
            get
            {
                return this.SelectionFrameStyle == SelectionFrameStyle.FirstSelection
                    || this.SelectionFrameStyle == SelectionFrameStyle.FirstSelectionResize
                    || this.SelectionFrameStyle == SelectionFrameStyle.Selection
                    || this.SelectionFrameStyle == SelectionFrameStyle.SelectionResize;
            }
        }
        //-------------------------------------------------------------------------
        // Returns whether the frame is a resize (regular or ghost) frame
        public bool IsResizeStyle
        {
            // GhostResize counts as resizable but not as a selection.
            get
            {
                return this.SelectionFrameStyle == SelectionFrameStyle.GhostResize
                    || this.SelectionFrameStyle == SelectionFrameStyle.FirstSelectionResize
                    || this.SelectionFrameStyle == SelectionFrameStyle.SelectionResize;
            }
        }
        #endregion

        #region Capability methods
        //-------------------------------------------------------------------------
        // Returns true if the current selectionframe has the given capability
        private bool HasCapability(SelectionFrameCaps capability)
        {
            // Requires every bit of the given capability to be set, not just any one of them.
            return ((this.SelectionFrameCaps & capability) == capability);
        }
        //-------------------------------------------------------------------------
        // Adds given capability to the SelectionFrame's capabilities
        private void AddCapabilities(SelectionFrameCaps eCapabilities)
        {
            this.SelectionFrameCaps |= eCapabilities;
        }
        //-------------------------------------------------------------------------
        // Removes the given capability from the SelectionFrame's capabilities
        private void RemoveCapabilities(SelectionFrameCaps eCapabilities)
        {
            this.SelectionFrameCaps &= ~eCapabilities;
        }
        #endregion

        #region Methods
        //-------------------------------------------------------------------------
        public void Invalidate(Atom.Atom displayAtom)
        {
            if (displayAtom == null) return;

            //invalidate the outter rect
            displayAtom.Invalidate(_rectOutter);
            //invalidate the resize rects if necessary
            if (this._rectResize != null)
            {
                // Handles are invalidated separately only when the first handle is larger than the
                // outer rect; otherwise the outer rect invalidation already covers them.
                if (this._rectResize[0].Width > this._rectOutter.Width
                    || this._rectResize[0].Height > this._rectOutter.Height)
                {
                    foreach (Rectangle rect in _rectResize)
                    {
                        displayAtom.Invalidate(rect);
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        // Returns true if the given point is within the outer rect of the selectionframe
        public bool Contains(Point p)
        {
            return _rectOutter.Contains(p);
        }
        //-------------------------------------------------------------------------
        // Returns true if the given point is within the inner rect of the selectionframe
        public bool ContainsInner(Point p)
        {
            return _rectInner.Contains(p);
        }
        //-------------------------------------------------------------------------
        // Returns true and the resize mode if the point is within the SelectionFrame
        // Returns false if the point is not in the frame
        public bool HitTest(Point p, ref ResizeMode mode)
        {
            //context click and normal selection event should not be effected by selection frame
            if (_rectInner.Contains(p))
            {
                mode = ResizeMode.None;
                return true;
            }

            // Past this line the point lies on the border between the inner and outer rects.
            if (!_rectOutter.Contains(p)) return false;

            //hit inside
            if (this.HasCapability(SelectionFrameCaps.IsResize))
            {
                //if hit resize handle, no completely in the inside
                ResizeMode[] modes = { ResizeMode.NW, ResizeMode.NE, ResizeMode.SW, ResizeMode.SE,
                                    ResizeMode.N, ResizeMode.S, ResizeMode.E, ResizeMode.W };
                // Without N/S handles, indices 4 and 5 hold the E and W handles, so the mode table
                // is shifted to match the array layout.
                if (!this.HasCapability(SelectionFrameCaps.HasNS))
                {
                    modes[4] = ResizeMode.E;
                    modes[5] = ResizeMode.W;
                }
                // Loops over _numRects rather than the array length, so entries left from an
                // earlier, larger layout are never tested.
                for (int i = 0; i < _numRects; ++i)
                {
                    if (_rectResize[i].Contains(p))
                    {
                        mode = modes[i];
                        return true;
                    }
                }
            }
            //no resize event, should remain false
            mode = ResizeMode.None;
            //we return true because of overlay
            return true;
        }
        #endregion
    }
}
