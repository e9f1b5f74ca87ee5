/*
 * Base class for handlers that process input while the application is in one mode, tied to a
 * MainWindowHost and an ApplicationMode fixed at construction. Subclasses override the empty
 * lifecycle hooks for mode start and stop, focus loss, page and popup changes, and child transform
 * changes. The protected helpers pass cursor, focus and repaint requests on to the owner.
 */
namespace PelteMex.AppManager
{
    using System.Drawing;

    using PelteMex.Atom;
    using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
    using PelteMex.Rubicon.Rubicon;
    using PelteMex.Rubicon.AppManager;

    public class AppModeHandler : InputHandler
    {
        protected ApplicationMode _modeType;

        protected MainWindowHost _owner;

        /// <summary>
        /// Being private, this constructor cannot be used from outside the class, so other code
        /// must supply an owner and a mode.
        /// </summary>
        private AppModeHandler()
        {
        }

        public MainWindowHost Owner => _owner;

        public ApplicationMode ModeType => _modeType;

        public IAtomCommander AtomCommander
        {
            get;
            set;
        }

        public AppModeHandler(MainWindowHost owner, ApplicationMode type)
        {
            _owner = owner;
            _modeType = type;
        }

        public virtual void OnStart(ApplicationMode prevMode)
        {
        }

        public virtual void OnStop(ApplicationMode newMode)
        {
        }

        public virtual void OnLostFocus()
        {
        }

        public virtual void OnPrePageChanged(Page curPage, bool isUndoRedo)
        {
        }

        public virtual void OnPostPageChanged(Page newPage, bool isUndoRedo)
        {
        }

        public virtual void OnPopupChanged(Page popup, bool opened)
        {
        }

        /// <summary>
        /// Returns true unless a subclass overrides it.
        /// </summary>
        public virtual bool OnModeSwitch(ApplicationMode newMode) => true;

        public virtual void OnChildTransformChanged(Atom child, AtomTransformType type)
        {
        }

        /// <summary>
        /// Requires _owner and its MainWindow to be non-null; the cursor is set on the shared main
        /// window, not on the handler.
        /// </summary>
        protected internal void CursorSet(AtomCursor cursor) => _owner.MainWindow.Cursor = cursor;

        protected internal void Focus() => _owner.Focus();

        protected internal void Invalidate(Rectangle rect) => _owner.Invalidate(rect);
    }
}
