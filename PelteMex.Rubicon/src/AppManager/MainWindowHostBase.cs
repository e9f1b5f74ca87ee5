/*
 * Abstract base for hosting an atom main window. It keeps a pending invalidation rectangle and
 * raises delegate callbacks for redraw, focus and cursor changes, which a concrete host acts on.
 * It also turns a draw pass into a list of render updates: Invalidate gathers dirty areas and
 * signals RedrawNeeded, then Update(bool, …) draws MainWindow into MainDC over that area and
 * resets it. Most IMainWindowHost members are empty virtuals for subclasses to override.
 * MainWindow and MainDC must be set before the drawing, sizing and scrolling members are used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AtlasCore.Refactor.RubiconRefactorInterfaces;

using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;

using ProjectSys;

namespace PelteMex.Rubicon.AppManager
{
    public abstract partial class MainWindowHostBase : IMainWindowHost, IAtomLookup
    {
        /// <summary>
        /// Backing field so the Cursor setter can notify only when the value changes.
        /// </summary>
        private AtomCursor _cursor;
        protected readonly SystemButtonInputFilter _inputHandler;
        protected readonly IAppMngr _appMngr;


        /// <summary>
        /// Public delegate fields rather than events, so any holder can invoke or replace them; the
        /// concrete host hooks these to react to the window.
        /// </summary>
        public CursorChangedEventHandler CursorChangedChanged;
        public Action<InputMethod> InputMethodChanged;
        public Action RedrawNeeded;
        public Action RedrawNow;
        public Action Focused;
        public Action DialogOpened;

        public abstract PageLayout GetPageLayout(DesignManager designManager);

        public IInputHandler InputHandler => _inputHandler;
        public AtomDC MainDC { get; protected set; }
        public IAtomCommander AtomCommandService { get; protected set; }

        public PelteMex.Atom.ApplicationMode Mode { get; protected set; } = ApplicationMode.Edit;

        public Color BackgroundColor { get; } = Color.White;

        /// <summary>
        /// Empty means nothing is pending and AtomDC.InvalidateAll means everything is; anything
        /// else is the union of rectangles invalidated since the last Update.
        /// </summary>
        private Rectangle _invalidateRect = Rectangle.Empty;

        public MainWindowHostBase(IAppMngr appMngr)
        {
            _appMngr = appMngr;


            _inputHandler = new SystemButtonInputFilter();
        }

        #region IMainWindowHost Members

        public virtual InputMethodType InputType { get; set; }
        public bool IsPrint => false;
        public bool Capture { get; set; }

        public AtomCursor Cursor
        {
            get { return _cursor; }
            set
            {
                // Setting the same cursor again raises nothing, so subscribers see only real
                // changes.
                if (_cursor != value)
                {
                    _cursor = value;
                    CursorChangedChanged?.Invoke(_cursor);
                }
            }
        }

        public MainWindowDialogRetrievalMode DialogMode { get; set; }

        public PelteMex.Atom.MainWindow MainWindow { get; set; }

        /// <summary>
        /// Sets focus to the window or control associated with this object.
        /// </summary>
        /// <returns>True if focus was set (or deferred).</returns>
        public virtual bool Focus()
        {
            // Returns true even when nobody handles Focused, which is how the deferred case is
            // reported.
            Focused?.Invoke();
            return true;
        }

        public virtual void OnFocus(bool focused)
        {
            MainWindow?.OnFocus(focused);
        }

        public virtual void Update()
        {
            if (MainWindow == null)
            {
                return;
            }

            // While the main window suspends drawing, RedrawNow is not raised and the redraw is
            // left to a later call.
            if (!MainWindow.IsDrawingSuspended())
            {
                RedrawNow?.Invoke();
            }
        }

        public List<AtomRenderData> Update(bool fullRedraw, IEnumerable<string> lastRenderedAtoms)
        {
            // A full redraw replaces the accumulated rectangle with InvalidateAll;
            // lastRenderedAtoms goes to the DC with the area to draw.
            MainDC.StartNewRenderCycle(fullRedraw ? AtomDC.InvalidateAll : _invalidateRect, lastRenderedAtoms);
            MainWindow.Draw(MainDC);
            List<AtomRenderData> renderUpdates = MainDC.GetRenderUpdates();
            // Reset only after the updates are collected, so the next cycle covers just what is
            // invalidated from here on.
            _invalidateRect = Rectangle.Empty;
            return renderUpdates;
        }

        public Rectangle GetInvalidateRect()
        {
            return _invalidateRect;
        }

        public virtual void Invalidate(Rectangle rect)
        {
            // Example: invalidating (0,0,10,10) and then (20,20,5,5) leaves (0,0,25,25). Once
            // InvalidateAll is stored, later rectangles are ignored until Update resets it.
            // RedrawNeeded fires on every call, even when nothing changes.
            if (rect == AtomDC.InvalidateAll)
            {
                _invalidateRect = AtomDC.InvalidateAll;
            }
            else if (_invalidateRect != AtomDC.InvalidateAll)
            {
                if (_invalidateRect.IsEmpty)
                {
                    _invalidateRect = rect;
                }
                else
                {
                    // Union is the bounding box of both, so it can include area that was never
                    // invalidated.
                    _invalidateRect = Rectangle.Union(_invalidateRect, rect);
                }
            }

            RedrawNeeded?.Invoke();
        }

        public virtual Point PointToClient(Point p)
        {
            // Identity mapping: the base host treats client and screen coordinates as the same.
            return p;
        }

        public virtual Point PointToScreen(Point p)
        {
            return p;
        }

        public virtual void ResetInputMethod() { }
        public virtual void ResetInputMethod(ScreenModelFlags flags) { }

        public virtual void SuspendInputMethod() { }

        public virtual void ResumeInputMethod(bool rebuild) { }

        public virtual bool IsInputMethodSuspended()
        {
            // The base host reports its input method as suspended until a subclass says otherwise.
            return true;
        }

        public virtual void OnPrePageEdit(PelteMex.Atom.Page page, string name) { }
        public virtual void OnPostPageEdit(PelteMex.Atom.Page page, string name) { }
        public virtual void UpdateScreen() { }

        public virtual void OnChildTransformChanged(PelteMex.Atom.Atom child, AtomTransformType type) { }

        public virtual void UpdateMousePosition(MouseEventArgs e) { }

        public virtual void CancelLastDragDrop() { }

        public virtual void SetDialogReturn(DialogReturn dialogReturn) { }

        public virtual void CompleteOpenEditInPlace(bool canEdit)
        { }

        public virtual void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC) { }

        public virtual void ReloadInputMethod()
        {
            // Steps through None and back, so an overriding InputType setter sees a change even
            // when the type stays the same.
            InputMethodType inputType = InputType;
            InputType = InputMethodType.None;
            InputType = inputType;
        }

        public MpsManager ProjectManager { get; set; }

        #endregion

        public virtual bool OnIdle()
        {
            return false;
        }

        public virtual void Dispose()
        {
            if (MainWindow != null)
            {
                // Cleared after disposing, so a second Dispose does nothing.
                MainWindow.Dispose();
                MainWindow = null;
            }
        }

        public virtual void OnSizeChange(Size size)
        {
            // Bounds is always updated, but the window's box is set and a full redraw requested
            // only when the size really changed; MainWindow must not be null here.
            Rectangle rect = new Rectangle(Point.Empty, size);
            Bounds = rect;

            if(MainWindow.BoundingBox != rect)
            { 
                MainWindow.BoundingBox = rect;

                Invalidate(AtomDC.InvalidateAll);
            }
        }

        public Rectangle Bounds
        {
            get;
            set;
        }

        public void ValidateScrollBounds(ref Point scroll)
        {
            // Requires MainWindow to be an AtomOpen. Offsets run from zero down to the negative of
            // the overflow. Example: content width 800 in bounds 500 gives a minimum of -300, so
            // X=50 becomes 0, X=-400 becomes -300 and X=-100 stays.
            Size contentSize = ((AtomOpen)MainWindow).GetScrollSize();
            Size minScrollOffset = new Size(-(contentSize.Width - Bounds.Width), -(contentSize.Height - Bounds.Height));

            // Content with zero width pins the offset to 0 on that axis; the same rules apply to Y
            // below.
            if (contentSize.Width == 0 || scroll.X > 0)
            {
                scroll.X = 0;
            }
            else if (scroll.X < minScrollOffset.Width)
            {
                scroll.X = minScrollOffset.Width;
            }

            if (contentSize.Height == 0 || scroll.Y > 0)
            {
                scroll.Y = 0;
            }
            else if (scroll.Y < minScrollOffset.Height)
            {
                scroll.Y = minScrollOffset.Height;
            }
        }

        public virtual InputMethod CurrentInputMethod { get; }

        public PelteMex.Atom.Atom FindAtomById(string atomId)
        {
            // Returns null when no main window is attached, instead of throwing.
            return MainWindow?.FindUniqueId(atomId);
        }
    }
}
