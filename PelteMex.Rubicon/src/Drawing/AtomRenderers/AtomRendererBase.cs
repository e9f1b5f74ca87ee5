/*
 * Turns one atom into an AtomRenderData record and queues it on a drawing context through
 * AddRendererUpdate. The public Draw overloads all lead into Draw(AtomDC). That method refreshes
 * the transform, drops atoms that are hidden, occluded, clipped away or not invalidated, and
 * otherwise calls the overridable OnDraw. OnDraw fills a render-data object and passes it to
 * CompleteDraw, which stamps the atom's identity, geometry and visibility onto it. GetDC,
 * GetClientDC and GetParentDC set up the main window's shared DC for the atom's own, client or
 * parent space and return the prior state so the caller can restore it.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Themes;
using ApplicationMode = PelteMex.Atom.ApplicationMode;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    /// <summary>
    /// TAtom fixes which atom type a renderer handles; the atom is set once in the constructor and
    /// cannot be replaced afterwards.
    /// </summary>
    public abstract class AtomRendererBase<TAtom> : IAtomRenderer<TAtom>
        where TAtom : Atom.Atom
    {
        private readonly TAtom _atom;
        /// <summary>
        /// Computed once per closed generic type and written into every record's AtomType, so all
        /// renderers of one TAtom report the same name.
        /// </summary>
        private static readonly string AtomTypeName = typeof(TAtom).Name;
        /// <summary>
        /// Holds the matrix handed back through the ref Draw overload; Draw(AtomDC) replaces it
        /// with the DC transform only when the atom is actually drawn.
        /// </summary>
        private AtomMatrix _screenMatrix;
        protected AtomRendererBase(TAtom atom)
        {
            _atom = atom;
        }
        /// <summary>
        /// The cast means any IAtomDC that is not an AtomDC throws InvalidCastException here.
        /// </summary>
        Atom.Atom.DrawResult IAtomRenderer.Draw(IAtomDC dc, ref AtomMatrix screenMatrix)
        {
            return Draw((AtomDC)dc, ref screenMatrix);
        }
        /// <summary>
        /// Redraws the atom in its parent's space on the main window's DC, then restores the DC
        /// state it found. An invisible atom returns OverlayDraw without touching the DC, and a
        /// missing main window yields Nothing.
        /// </summary>
        public virtual Atom.Atom.DrawResult Draw()
        {
            if (!_atom.Visible)
            {
                return Atom.Atom.DrawResult.OverlayDraw;
            }
            var parentDC = GetParentDC(out AtomDcState prevState);
            if (parentDC == null)
            {
                return Atom.Atom.DrawResult.Nothing;
            }
            var result = Draw((AtomDC)parentDC);
            parentDC.SetState(prevState);
            return result;
        }
       
        public virtual void InvalidateCache()
        {
            //required by IAtomRenderer interface, this lets base windows invalidate the atom drawing caches
            //derived atom types may use this as needed
        }

        /// <summary>
        /// The incoming matrix is stored first, so an early exit hands the caller its own matrix
        /// back unchanged; only a full draw swaps in the cloned DC transform.
        /// </summary>
        public Atom.Atom.DrawResult Draw(AtomDC dc, ref AtomMatrix screenMatrix)
        {
            _screenMatrix = screenMatrix;
            var result = Draw(dc);
            screenMatrix = _screenMatrix;
            return result;
        }

        public virtual Atom.Atom.DrawResult Draw(AtomDC dc)
        {
            // The transform is refreshed before any check, ahead of the occlusion test and
            // clipping that read the atom's geometry.
            this._atom.UpdateTransform();

            if (_atom.InHiddenCell)
            {
                // Even a skipped atom queues a record marked invisible, and the method returns
                // OverlayDraw as in the other invisible cases.
                CompleteDraw(dc, new AtomRenderData { Visible = false });
                return Atom.Atom.DrawResult.OverlayDraw;
            }

            // An invisible atom is still drawn when it is embedded, in hotspot mode, or while a
            // system dialog is open. It is also drawn when it lacks the capability for the current
            // mode, for example Design mode without Capability.DesignTime. && binds tighter than
            // ||, so each mode test pairs only with its own capability check.
            if ((!_atom.Visible))
            {
                //Allow Atom to draw is call is made from rubicon renderer
                var allow = _atom.IsEmbedded || _atom.Mode == ApplicationMode.RubiconHotspot ||
                            _atom.MainWindow.InSystemDialog() ||
                            _atom.Mode == ApplicationMode.Design && !_atom.HasCapability(Capability.DesignTime) ||
                            _atom.Mode == ApplicationMode.Run && !_atom.HasCapability(Capability.RunTime) ||
                            _atom.Mode == ApplicationMode.RubiconEditing &&
                            !_atom.HasCapability(Capability.RubiconEditing);
                if (!allow)
                {
                    CompleteDraw(dc, new AtomRenderData { Visible = false });
                    return Atom.Atom.DrawResult.OverlayDraw;
                }
            }

            // if atom is obscured entirely by a later drawn (greater Z-order) atom, teh current draw is not necessary
            // occluding is true if the atom is inside another atom since their draws occur in the parents
            // could be overlay (animator) or a serialized atom
            if (Atom.Atom.IgnoreZOrderInDraw == false && _atom.TopAtom != null &&
                _atom.MainWindow.IsRectOccluded(_atom.ScreenRect, _atom.TopAtom.ZOrder) && _atom.GetType() != typeof(Page))
            {
                // Occluded atoms return Nothing and queue no record. Page atoms are exempt, and
                // the test is skipped when IgnoreZOrderInDraw is set or the atom has no TopAtom.
                return Atom.Atom.DrawResult.Nothing;
            }

            //draw and record correct cliprect
            var previousState = dc.GetState();

            // A false result from SetClipping means no part of the atom is left to draw, but a
            // dragged atom is drawn anyway. The DC state is restored before the invisible record
            // is queued.
            if (!SetClipping(dc) && !_atom.IsAtomDragging)
            {
                dc.SetState(previousState);
                CompleteDraw(dc, new AtomRenderData { Visible = false });
                //not visible, so don't draw
                return Atom.Atom.DrawResult.OverlayDraw;
            }

            //check if atom is invalidated
            if (!dc.IsInvalidated())
            {
                //restore dc state
                dc.SetState(previousState);
                return Atom.Atom.DrawResult.Nothing;
            }
            // Reached only for invalidated atoms; this clone is what the ref Draw overload returns
            // to its caller.
            _screenMatrix = dc.Transform.Clone();

            var result = Atom.Atom.DrawResult.Composite;

            // draw ourself
            OnDraw(dc);

            //restore dc state
            dc.SetState(previousState);

            return result;
        }

        /// <summary>
        /// The default sends a plain record carrying only the common fields. Renderers that
        /// override it build a larger AtomRenderData subclass and end with CompleteDraw, since that
        /// call is what queues the record.
        /// </summary>
        protected virtual void OnDraw(AtomDC dc)
        {
            CompleteDraw(dc, new AtomRenderData());
        }

        protected virtual void CompleteDraw(AtomDC dc, AtomRenderData renderData)
        {
            // Example: Offset (5,0), Position (10,20), parent scroll (0,-30) and size 40x10 give
            // (15,-10,40,10), which is then converted into the parent's local space. With no
            // parent the scroll is zero and no conversion happens.
            var scroll = _atom.Parent?.Scroll ?? Point.Empty;
            //get the screen bounds without clipping
            //determine the dimensions:
            Rectangle rect = new Rectangle(_atom.Offset.X + _atom.Position.X + scroll.X,
                _atom.Offset.Y + _atom.Position.Y + scroll.Y, _atom.Size.Width, _atom.Size.Height);
            // if we have a parent, we should do coordinate translation so that the coordinates are relative to our parent
            if (_atom.Parent != null)
            {
                rect.Location = _atom.Parent.ClientToLocal(rect.Location);
            }

            renderData.AtomId = _atom.UniqueId;
            renderData.Enabled = _atom.Enabled;
            renderData.ParentAtomId = _atom.Parent?.UniqueId;
            renderData.AtomType = AtomTypeName;
            renderData.Rect = rect;
            renderData.Scale = _atom.Scale;
            renderData.Rotation = _atom.Rotation;
            renderData.ZOrder = _atom.ZOrder;
            renderData.ClientRect = _atom.ClientRect;
            // Container atoms supply their own clip setting; every other atom clips to its parent
            // rectangle.
            renderData.ClipContent = _atom is AtomOpen atomOpen ? atomOpen.ClipContent : ThemeClipContent.ParentRect;

            // In design mode on a screen DC, Hidden is only ever added to and Visible is left as
            // the caller set it. Otherwise Hidden is cleared, and Visible can only drop to false,
            // so a record built with Visible = false stays invisible.
            if (_atom.Mode == ApplicationMode.Design && !dc.IsPrintDc)
            {
                renderData.Hidden |= _atom.Hidden;
            }
            else
            {
                renderData.Hidden = false;
                renderData.Visible &= _atom.Visible;
            }

            dc.AddRendererUpdate(renderData);
        }

        protected void DrawBkgImage(AtomDC dc, ControlState state)
        {
            var tmp = _atom.BackgroundAtomImage;
        }

        /// <summary>
        /// Points the DC at the atom's local space and size. Draw uses the boolean result to decide
        /// whether anything is visible, and derived renderers override it to clip differently.
        /// </summary>
        protected virtual bool SetClipping(AtomDC dc)
        {
            return dc.SetClientSpace(_atom.LocalMatrix, _atom.Size);
        }

        /// <summary>
        /// Returns null with a null state when there is no main window; otherwise the caller must
        /// restore prevState on the shared DC when done.
        /// </summary>
        protected IAtomDC GetDC(out AtomDcState prevState)
        {
            if (_atom.MainWindow == null)
            {
                prevState = null;
                return null;
            }

            var atomDC = _atom.MainWindow.DC;
            prevState = atomDC.GetState();
            //setup so only our atom is drawn
            var rect = _atom.LocalRect;

            _atom.LocalToScreen(ref rect);
            atomDC.ResetClipping();

            atomDC.SetClientSpace(_atom.LocalMatrix, rect.Size);

            return atomDC;
        }

        /// <summary>
        /// Like GetDC, but the DC is set up for the atom's client matrix and client size.
        /// </summary>
        public IAtomDC GetClientDC(out AtomDcState prevState)
        {
            if (_atom.MainWindow == null)
            {
                prevState = null;
                return null;
            }

            var atomDC = _atom.MainWindow.DC;
            prevState = atomDC.GetState();
            //setup so only our atom is drawn
            var rect = _atom.ClientRect;

            _atom.LocalToScreen(ref rect);
            atomDC.ResetClipping();

            atomDC.SetClientSpace(_atom.LocalClientMatrix, _atom.ClientRect.Size);

            return atomDC;
        }

        /// <summary>
        /// A top-level atom uses the current page as its parent space, falling back to the main
        /// window when no page is current. The caller restores prevState afterwards, as Draw()
        /// does.
        /// </summary>
        protected IAtomDC GetParentDC(out AtomDcState prevState)
        {
            //set up dc for parent orientation
            if (_atom.MainWindow == null)
            {
                prevState = null;
                return null;
            }

            AtomOpen parent = _atom.Parent;
            if (_atom.Parent == null)
            {
                parent = _atom.MainWindow.CurrentPage;
                if (parent == null)
                    parent = _atom.MainWindow;
            }

            var atomDC = _atom.MainWindow.DC;
            
            prevState = atomDC.GetState();
            atomDC.ResetClipping();

            atomDC.SetClientSpace(parent.LocalClientMatrix, parent.Size);

            return atomDC;
        }

        /// <summary>
        /// Enabled atoms keep the colour as given; disabled ones get the theme's Disabled variant
        /// of it.
        /// </summary>
        public virtual Color GetAdjustedColor(Color inputColor)
        {
            return _atom.Enabled ? inputColor : IThemeHelper.StateColor(inputColor, ControlState.Disabled);
        }

        public virtual bool ShowCaret(Atom.Atom atom)
        {
            return false;
        }

        public virtual bool HideCaret(Atom.Atom atom)
        {
            return true;
        }

        /// <summary>
        /// Null gives no answer of its own; overrides can return a definite result for point hit
        /// tests.
        /// </summary>
        public virtual bool? CustomContainsLocalPoint(Point point)
        {
            return null;
        }

        /// <summary>
        /// Same convention as CustomContainsLocalPoint, for screen-rectangle intersection.
        /// </summary>
        public virtual bool? CustomIntersectsWithScreenRect(Rectangle rect)
        {
            return null;
        }

        /// <summary>
        /// used for wildcard or dybnamic entries that must be generically responsive to unknown atoms
        /// </summary>
        private struct DrawEnableData
        {
            public DrawEnableData(Atom.Atom atom)
            {
                _initialEnabled = atom.Enabled;
                _initialVisible = atom.Visible;
                _atom = atom;
                atom.Enabled = true;
                atom.Visible = true;
            }

            public void ResetState()
            {
                _atom.Enabled = _initialEnabled;
                _atom.Visible = _initialVisible;
            }

            private readonly bool _initialEnabled;
            private readonly bool _initialVisible;
            private readonly Atom.Atom _atom;
        }
    }
}
