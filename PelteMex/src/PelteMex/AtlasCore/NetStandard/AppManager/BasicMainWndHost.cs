/*
 * Meets IMainWindowHost with inert members. The settable properties only store what they are
 * given, queries give fixed answers, and the notification, input-method and drag calls do nothing.
 */
using System;
using System.Drawing;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.AtlasCore.NetStandard.AppManager
{
    /// <summary>
    /// A host with no window, for a MainWindow that is built only to work on a project, such as
    /// counting its media while importing: it draws nothing and takes no input.
    /// </summary>
    public class BasicMainWndHost : IMainWindowHost
    {
        public MainWindow MainWindow { get; set; }
        public ApplicationMode Mode { get; set; }
        public InputMethodType InputType { get; set; }
        public MainWindowDialogRetrievalMode DialogMode { get; set; }
        public bool IsPrint => false;
        public bool Capture { get; set; }
        /// <summary>
        /// Starts at the default cursor, so a read before any set does not return null.
        /// </summary>
        public AtomCursor Cursor { get; set; } = AtomCursors.Default;

        public void Dispose() { }
        /// <summary>
        /// Reports that focus was not taken.
        /// </summary>
        public bool Focus() { return false; }
        public void Update() { }
        /// <summary>
        /// Invalidate records nothing, so this returns Rectangle.Empty whatever was passed to it.
        /// </summary>
        public Rectangle GetInvalidateRect() { return Rectangle.Empty; }
        public void Invalidate(Rectangle rect) { }
        /// <summary>
        /// Client and screen coordinates are treated as the same, so points come back unchanged in
        /// both directions.
        /// </summary>
        public Point PointToClient(Point p) { return p; }
        public Point PointToScreen(Point p) { return p; }
        public void ResetInputMethod() { }
        public void SuspendInputMethod() { }
        public void ResumeInputMethod(bool rebuild) { }
        public void ReloadInputMethod() { }
        public void OnPrePageEdit(Page page, string name) { }
        public void OnPostPageEdit(Page page, string name) { }
        public void OnChildTransformChanged(PelteMex.Atom.Atom child, AtomTransformType type) { }
        public void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC) { }
        public void UpdateMousePosition(MouseEventArgs e) { }
        public void SetDialogReturn(DialogReturn dialogReturn) { }
        public void CompleteOpenEditInPlace(bool canEdit) { }
        public void CancelLastDragDrop() { }
    }
}
