/*
 * Do-nothing IMainWindowHost for when no real window exists. Calls succeed without effect, Focus
 * and OnIdle report true, points pass through unchanged and no area is ever pending redraw.
 * MainWindow and ProjectManager have no setter and stay null. BeginInvoke is the only member with
 * behaviour.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

using AtlasCore.Base.RubiconRefactorInterfaces;

using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;
using ProjectSys;

namespace PelteMex.Rubicon.AppManager
{
    public class NullMainWndHost : IMainWindowHost
    {
        public void Dispose() { }
        public InputMethodType InputType { get; set; }
        public ApplicationMode Mode { get; set; }
        public bool IsPrint => false;
        public bool Capture { get; set; }

        /// <summary>
        /// Starts as the default cursor; setting it just stores the value.
        /// </summary>
        public AtomCursor Cursor { get; set; } = AtomCursors.Default;

        public MainWindowDialogRetrievalMode DialogMode { get; set; }
        public MainWindow MainWindow { get; }
        public Color BackgroundColor => Color.White;
        #region IMainWindowHost Members

        public bool Focus()
        { return true; }

        public void OnFocus(bool focused)
        { }

        public void Update()
        { }

        public Rectangle GetInvalidateRect()
        {
            // Always empty, because Invalidate discards every rectangle.
            return Rectangle.Empty;
        }

        public void Invalidate(Rectangle rect)
        { }
        public Point PointToClient(Point p) { return p; }
        public Point PointToScreen(Point p) { return p; }

        public void ResetInputMethod()
        { }

        public void SuspendInputMethod()
        { }

        public void ResumeInputMethod(bool rebuild)
        {  }

        /// <summary>
        /// Always reports the input method as suspended.
        /// </summary>
        public bool IsInputMethodSuspended()
        { return true; }

        public void OnPrePageEdit(Page page, string name) { }
        public void OnPostPageEdit(Page page, string name) { }

        public void UpdateScreen()
        { }

        public void OnChildTransformChanged(PelteMex.Atom.Atom child, AtomTransformType type) { }

        public void CancelLastDragDrop()
        { }

        public void UpdateMousePosition(MouseEventArgs e) { }
        public void SetDialogReturn(DialogReturn dialogReturn) { }

        public void CompleteOpenEditInPlace(bool canEdit) { }

        public void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC) { }

        public IAsyncResult BeginInvoke(Delegate method)
        {
            // The context is captured on the calling thread. A pool task then Sends the delegate
            // back to that context, so the returned Task completes only after the delegate has
            // run. With no context, null is returned and the delegate never runs. DynamicInvoke
            // passes no arguments, so the delegate must take none.
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                return Task.Run(() => context.Send(_ => method.DynamicInvoke(), null));
            }

            return null;
        }

        public void ReloadInputMethod() { }

        public MpsManager ProjectManager { get; }

        #endregion

        public bool OnIdle()
        {
            return true;
        }
    }
}
