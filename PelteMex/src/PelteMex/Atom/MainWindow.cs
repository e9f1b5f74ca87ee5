/*
 * Root of the on-screen atom tree. It holds the current page, the popups stacked above it and a
 * stack of modal atoms, and it sends every mouse, select, key and drag event either to the
 * captured atom, to the top modal atom, to a hit-tested atom or to the focused atom. Page open,
 * close, save and navigation requests go through the project context and the app UI, and always
 * end in ChangePage or the popup add and remove methods, which keep _pageList, the child list and
 * focus in step. Slot 0 of _pageList is always the current page, and later slots are popups.
 * Drawing can be suspended by nesting Suspend and Resume calls, which gather invalidated areas
 * into one repaint. Message-window insertions wrap each edit between PreMsgWndInsert and
 * PostMsgWndInsert so that prediction, undo and speech stay balanced.
 */
using PelteMex.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Timers;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using ProjectSys;
using PelteMex.Themes;
using PelteMex.AseCore.Engine;
using PelteMex.AtlasCore.Base;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard.Media;
using Common.NetStandard;
using CommonRefactor.Base.Threading;
using AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
    /// <summary>
    /// Built with a null parent, so this window is the root of its atom tree, and its Capabilities
    /// are cleared to None. Focus, modal state, page slots and the suspended-draw rectangle live
    /// here and are shared by every page and popup shown inside it.
    /// </summary>
    [SuppressMessage("ReSharper", "LocalizableElement")]
    [SuppressMessage("ReSharper", "NonLocalizedString")]
	public class MainWindow : AtomOpen, IMainWindow
    {
        //---------- Public Notifications and Events ------------

        public event EventHandler OnChatModeChanged;
        /// <summary>
        /// PrePageChanged gets the outgoing page before it is removed, and PostPageChanged gets the
        /// incoming one, which may be null, after it is added and refreshed. PageReset is raised
        /// only from OnAfterPageReload.
        /// </summary>
        public event PageChangeEvent PrePageChanged;
        public event PageChangeEvent PostPageChanged;
        public event PageChangeEvent PageReset;
        /// <summary>
        /// Raised with opened true from InternalPopupAdd before the popup is added to the page
        /// list, and with false at the end of PopupRemove after focus has been settled.
        /// </summary>
        public event PopupChangeEvent PopupChanged;
        /// <summary>
        /// Raised from the animation timer every 250 ms, but only while the timer is enabled (Use
        /// mode, through EnableAnimation) and the settings cache turns symbol animation on.
        /// </summary>
        public event SymbolAnimationHandler OnAnimationTick;
        /// <summary>
        /// The sender passed to handlers is the matching EventQueueItem, not this window, and the
        /// event fires at most once per executed queue.
        /// </summary>
        public event EventHandler OnExecuteSelectionEvent;
        public delegate bool KeyEventDelegate(KeyEventArgs e);
        public delegate bool KeypressEventDelegate(KeyPressEventArgs e);
        public delegate void PageChangeEvent(Page page);
        public delegate void PopupChangeEvent(Page popup, bool opened);
        public delegate void SymbolAnimationHandler(object sender, EventArgs e);
        /// <summary>
        /// Consulted before the focused atom for both KeyDown and KeyUp; a true return consumes the
        /// key and the focused atom never sees it. KeypressDelegate plays the same role for
        /// KeyPress.
        /// </summary>
        public KeyEventDelegate KeyDelegate;
        public KeypressEventDelegate KeypressDelegate;
        /// <summary>
        /// Handlers get the target atom with event args already mapped to that atom's local space,
        /// plus the raw screen-space args. Returning true stops both later handlers and the normal
        /// routing.
        /// </summary>
        public delegate bool MouseActionEvent(MouseActionType type, Atom atom, MouseEventArgs atomArgs, MouseEventArgs origArgs);
        public event MouseActionEvent MouseAction;

        private IAppMngr _appMngr;
        private IMainWindowHost _mainWindowHost;
        private Atom _focus;
        /// <summary>
        /// Holds the focused atom while the host window itself is unfocused, so OnFocus(true) can
        /// put it back.
        /// </summary>
        private Atom _prevFocus;
        private Atom _mouseCapture;
        /// <summary>
        /// Atom under the mouse on the previous move, used to send OnMouseLeave and OnMouseEnter
        /// when the hit atom changes. ChangePage clears it together with capture and the drag
        /// target.
        /// </summary>
        private Atom _prevMouseAtom;
        private Atom _prevDragAndDropAtom;
        /// <summary>
        /// Set only while drawing is suspended and cleared again at the outermost SuspendDrawing,
        /// so it tells whether a child's rectangle moved during the current suspension.
        /// </summary>
        private bool _childRectChanged = false;

        private Rectangle _caretRect;
        private MpsContext _projContext;
        /// <summary>
        /// The top of this stack takes all mouse, select and drag input and is the only subtree
        /// added to the screen model.
        /// </summary>
        private Stack<ModalStackItem> _modalStack;

        /// <summary>
        /// Slot 0 is the current page (it may hold null), later slots are popups, and the last slot
        /// is TopPage. The constructor seeds slot 0 so ChangePage can always overwrite it.
        /// </summary>
        private PageList _pageList;
        private Predictor _predictor;
        private Timer _computeTimer;
        private Timer _animationTimer;
        private const int _animationTickInterval = 250;
        private IAtomDC _dc;

        /// <summary>
        /// Nesting depth of SuspendDrawing. _suspendRect gathers every area invalidated while the
        /// depth is above zero and is flushed when the depth returns to zero.
        /// </summary>
        private int _suspendDrawingCount = 0;
        private int _prevSuspendCount = 0;
        private Rectangle _suspendRect = Rectangle.Empty;

        private int _caretBlinkDelay = 750;

        private SystemKeyboardManager _sysKeyboardMngr;

        /// <summary>
        /// Message-window text and mode, captured before a page change or on the switch from Use to
        /// Design, then handed to the next message window that can accept it in RefreshPage or on
        /// return to Use mode.
        /// </summary>
        private MessageWindowState _msgWndState;
        public event Action<Rectangle> CaretRectChanged;

        /// <summary>
        /// When true, later resizes re-fit the current page to the window; when false they only
        /// re-center it at its own scale.
        /// </summary>
        private bool _fitPage;
        public class FocusChangedEvent
        {
            public FocusChangedEvent(Atom oldFocus, Atom newFocus)
            {
                OldFocus = oldFocus;
                NewFocus = newFocus;
            }

            public Atom OldFocus { get; }
            public Atom NewFocus { get; }
        }

        public event Action<FocusChangedEvent> FocusChanged;

        /// <summary>
        /// Returns the live stack, not a copy, so a caller that pushes or pops here bypasses
        /// ModalAdd and ModalRemove.
        /// </summary>
        public Stack<ModalStackItem> ModalStack
        {
            get
            {
                return _modalStack;
            }
        }

        public MpsContext ProjectContext
        {
            get { return _projContext; }
        }

        public MpsMediaCacheManager MediaManager
        {
            get { return _projContext == null ? null : _projContext.MediaManager; }
        }

        public Rectangle CaretRect
        {
            get { return _caretRect; }
        }

        /// <summary>
        /// Pages carry their own theme; with no current page the app manager's default theme is
        /// used.
        /// </summary>
        public override PelteMex.Themes.ITheme Theme
        {
            get { return CurrentPage != null ? CurrentPage.Theme : _appMngr.DefaultTheme; }
        }

        public Predictor ThePredictor
        {
            // A predictor set on this window overrides the app manager's; setting null falls back
            // to the app manager's again.
            get { return _predictor ?? _appMngr.Predictor; }
            set { _predictor = value; }
        }

        public IAppMngr AppMngr
        {
            get { return _appMngr; }
            set { _appMngr = value; }
        }

        public IMainWindowHost MainWindowHost { get { return _mainWindowHost; } }
        

        public IAtomDC DC
        {
            get { return _dc; }
            set { _dc = value; }
        }

        public class AtomDCEventArgs : EventArgs
        {
            public AtomDCEventArgs(IAtomDC atomDC)
            {
                AtomDC = atomDC;
            }

            public IAtomDC AtomDC { get; }
        }
        public System.EventHandler<AtomDCEventArgs> AtomTransFormTypeSizeChanged;
        /// <summary>
        /// When still set at the outermost ResumeDrawing, the suspended area is widened to the
        /// whole client rectangle and the flag is cleared, so one full repaint follows.
        /// </summary>
        public bool BlockDrawing { get; set; }
        public override DrawResult Draw(IAtomDC dc)
        {
            // A print DC is drawn even while screen drawing is suspended, so printing never waits
            // for a ResumeDrawing.
            if (!dc.IsPrintDc && IsDrawingSuspended())
            {
                return DrawResult.NotNeeded;
            }

            return base.Draw(dc);
        }

        public override bool OnFocus(bool bFocus)
        {
            // On losing host focus the focused atom is stashed and focus cleared, so the atom
            // hides its caret; on regaining it the same atom is restored and prediction is rebuilt
            // for it.
            if (!bFocus)
            {
                _prevFocus = Focus;
                Focus = null;
            }
            else if (_prevFocus != null)
            {
                Focus = _prevFocus;
                _prevFocus = null;
                ResetPrediction();
            }

            return true;
        }

        public Atom Focus
        {
            get { return _focus; }
            set
            {
                // Setting the same atom again does nothing, so no OnFocus calls and no
                // FocusChanged event happen.
                if (_focus == value)
                    return;

                Atom oldFocus = _focus;

                if (_focus != null)
                {
                    AtomRenderer.HideCaret(_focus);
                    _focus.OnFocus(false);

                    // The exact-type test means a subclass of MessageWindow is not unhooked here,
                    // matching the exact-type test used when hooking below.
                    if (_focus.GetType() == typeof(MessageWindow))
                        ((MessageWindow)_focus).OnChatModeChanged -= HandleChatModeChanged;
                }

                _focus = value;

                // An atom can refuse focus by returning false from OnFocus(true); focus is then
                // left empty rather than kept on the old atom.
                if (_focus != null && !_focus.OnFocus(true))
                    _focus = null;

                if (_focus != null)
                {
                    if (_focus.GetType() == typeof(MessageWindow))
                    {
                        ((MessageWindow)_focus).OnChatModeChanged += HandleChatModeChanged;
                        // Each time a MessageWindow takes focus, its autocapitalize, autospace,
                        // speech and spell settings are read again from the settings store.
                        SetMsgWndPreferences((MessageWindow)_focus);
                    }

                    if (_mainWindowHost != null) _mainWindowHost.Focus();
                }

                // Raised after the swap is finished, with the atom actually focused, so NewFocus
                // is null when the requested atom refused focus.
                FocusChanged?.Invoke(new FocusChangedEvent(oldFocus, _focus));
            }
        }

        public Atom MouseCapture
        {
            get { return _mouseCapture; }
            set
            {
                // The host's OS-level capture follows the field: any non-null atom captures the
                // mouse, and null releases it.
                _mouseCapture = value;

                if (_mainWindowHost != null)
                    _mainWindowHost.Capture = (_mouseCapture == null) ? false : true;
            }
        }

        public Atom TopOfModalStack
        {
            get { return _modalStack.Count > 0 ? _modalStack.Peek().Atom : null; }
        }

        public AtomCursor Cursor
        {
            // Without a host, reads give the default cursor and writes are dropped.
            get { return _mainWindowHost?.Cursor ?? AtomCursors.Default; }
            set { if (_mainWindowHost != null) _mainWindowHost.Cursor = value; }
        }

        public void SetChildRectChanged()
        {
            // Calls made while drawing is not suspended are ignored, so the flag only reports
            // changes inside a suspension.
            if (_suspendDrawingCount > 0)
                _childRectChanged = true;
        }

        public bool HasChildRectChangedDuringSuspend()
        {
            return _childRectChanged;
        }

        public bool IsDrawingSuspended()
        {
            return _suspendDrawingCount > 0;
        }

        public bool DidSuspendedDraw()
        {
            // True while a suspension has gathered any non-empty area that has not yet been
            // flushed.
            return _suspendRect.Width > 0 && _suspendRect.Height > 0;
        }

        public IDisposable DoSuspendDrawing(bool sendUpdate = true)
        {
	        // Usage is "using (DoSuspendDrawing()) { ... }"; disposing the returned object calls
	        // ResumeDrawing with the same sendUpdate, so a suspend cannot be left unmatched by an
	        // early return or an exception.
	        SuspendDrawing();

	        return new Common.NetStandard.Disposer(() =>
	        {
                ResumeDrawing(sendUpdate);
            });
        }

        /// <summary>
        /// Invalidating the screen results in a call to Draw based on layout positioning.
        /// It is better to suspend the draw before doing any manipulation on the screen than
        /// to allow every individual resize or position change to call draw. Strive to call
        /// Suspend / Resume Drawing as the outer most function wherever Draw would normally be called.
        /// If you cannot be called by one central funtion use the DoSuspendDrawing() to create
        /// a disposable wrapper function.
        /// </summary>
        public void SuspendDrawing()
        {
            // Only the outermost suspend takes a snapshot of the host's pending invalidate
            // rectangle, so an area already waiting to be painted is repainted at resume. With two
            // nested suspends the depth goes 0 to 1 (snapshot taken) and then 1 to 2, and only the
            // second resume, from 1 to 0, flushes.
            if (_suspendDrawingCount == 0 && _prevSuspendCount >= 0)
            {
                if (_suspendDrawingCount < 0)
                    Console.WriteLine("unmatched suspend");
                _suspendRect = MainWindowHost.GetInvalidateRect();
                _childRectChanged = false;
            }
            _prevSuspendCount = _suspendDrawingCount;

            _suspendDrawingCount++;
        }

        public void ResumeDrawing(bool sendUpdate = true)
        {
            _prevSuspendCount = _suspendDrawingCount;
            // An extra resume keeps the depth at zero instead of letting it go negative.
            if (_suspendDrawingCount > 0)
                _suspendDrawingCount--;

            if (_suspendDrawingCount == 0)
            {
                if (BlockDrawing)
                {
                    BlockDrawing = false;
                    _suspendRect = ClientRect;
                }
                // Flushes the gathered area once, then zeroes its size so DidSuspendedDraw turns
                // false. With sendUpdate false the gathered area is thrown away without any
                // repaint.
                if (_suspendRect.Width > 0 && _suspendRect.Height > 0)
                {
                    if (sendUpdate)
                    {
                        Invalidate(_suspendRect);
                        // Invalidate alone only queues a paint; Update makes the host paint the
                        // flushed area before this call returns.
                        _mainWindowHost.Update();
                    }
                    _suspendRect.Width = _suspendRect.Height = 0;
                }
            }
        }

        public SystemKeyboardManager KeyboardManager { get { return _sysKeyboardMngr; } }
        public Page TopPage
        {
            get
            {
                // TopPage is the last list slot, normally the topmost popup, while BottomPage and
                // CurrentPage are slot 0. With no popups open all three are the same page.
                return _pageList.Count == 0?null:_pageList[_pageList.Count-1].Page;
            }
        }
        public Page BottomPage { get { return _pageList.Count == 0 ? null : _pageList[0].Page; } }
        /// <summary>
        /// Also safe after Dispose, which sets _pageList to null.
        /// </summary>
        public Page CurrentPage { get { return _pageList == null || _pageList.Count == 0 ? null : _pageList[0].Page; } }
        public void ChangePage(Page newPage, bool unloadPrevious)
        {
            Page curPage = CurrentPage;
            // In Use mode the outgoing page's PageClose script runs first, then activity close and
            // open, so scripts of the old page finish before the new page exists. The activity
            // calls do nothing when both pages share the same parent project.
            if (_mainWindowHost.Mode == ApplicationMode.Use)
            {
                // Make sure the code dies on the current page and a new context is started.
                if (curPage != null)
                    curPage.HandleEvent(ScriptEventType.PageClose, new[] { new EventObjectSetting(EventObjectType.ThisObject, curPage) }, true);

                ExecuteActivityEvent(ScriptEventType.ActivityClose, curPage, newPage);
                ExecuteActivityEvent(ScriptEventType.ActivityOpen, curPage, newPage);
            }

            // Message-window state is taken before the old page is removed, so its text can be
            // restored into the new page's message window by RefreshPage below.
            if (newPage != null) GrabMessageWindowState();

            OnPrePageChange(curPage);

            int insertIndex = -1;
            Page pageToClose = curPage;

            if (curPage != null)
            {
                // Remembers the old page's z position so the new page takes the same child slot
                // and popups above it stay above. It stays -1 when no page was current.
                insertIndex = _children.IndexOf(curPage);
                RemoveChild(curPage);
                // Focus, capture, hover and drag targets may point into the removed page, so all
                // are dropped before the new page is attached.
                Focus = null;
                _mouseCapture = null;
                _prevMouseAtom = null;
                _prevDragAndDropAtom = null;
            }

            curPage = newPage;
            // Slot 0 is overwritten in place, so popups in the later slots survive a page change.
            if (_pageList.Count > 0)
                _pageList[0].Page = curPage;
            else
                _pageList.Add(new PageListItem(curPage, false, null));

            if (curPage != null)
            {
                // AddChild calls OnAddChild, which activates the page and runs DiscoverTextFocus,
                // so focus is already on the new page before RefreshPage restores message-window
                // state.
                AddChild(curPage, insertIndex);

                RefreshPage(curPage);

                if (_mainWindowHost.Mode == ApplicationMode.Use)
                    curPage.HandleEvent(ScriptEventType.PageOpen, new[] { new EventObjectSetting(EventObjectType.ThisObject, curPage) });
            }
            else
                Focus = null;

            // The old page is closed only after the new one is in place, and only when asked, so a
            // caller may keep an unloaded page object for reuse.
            if (unloadPrevious && pageToClose != null)
                pageToClose.Close();

            OnPostPageChange(curPage);

            if (curPage != null)
            {
                // Fits or centers the new page for the current window size and repositions all
                // popups.
                DoFitPage();
            }
        }

        public int CursorBlinkDelay
        {
            get { return _caretBlinkDelay; }
            set { _caretBlinkDelay = value; }
        }
        public void OnBeforePageReload(Page page)
        {
            // Clear remembered focus that belongs to the page being reloaded.
            foreach (PageListItem item in _pageList)
            {
                if (item.PrevFocus != null && item.PrevFocus.PageOf() == page)
                    item.PrevFocus = null;
            }
        }

        public void OnAfterPageReload(Page page)
        {
            // After a reload focus is found again from scratch, prediction is rebuilt, and the
            // page is re-fitted before PageReset listeners run.
            DiscoverTextFocus();
            ResetPrediction();
            DoFitPage();
            if (PageReset != null)
                PageReset.Invoke(page);
        }
        public MessageWindow MsgWnd
        {
            get
            {
                // Non-null only while the focused atom is exactly a MessageWindow; a message
                // window that is open but not focused is not returned.
                return (_focus == null || _focus.GetType() != typeof(MessageWindow)) ? null : (MessageWindow)_focus;
            }
        }

        public bool InChatMode
        {
            get
            {
                // Asks the focused message window first and then the saved state waiting to be
                // restored, so chat mode carries across a page change.
                MessageWindow msgWnd = MsgWnd;
                if (msgWnd != null)
                    return msgWnd.InChatMode;
                else if (_msgWndState != null)
                    return _msgWndState.InChatMode;
                else
                    return false;
            }
        }

        public string PendingAbbreviation { get; set; }
        public string PendingExpansion { get; set; }

        public bool IsPrint { get { return MainWindowHost.IsPrint; } }

        public ISoundManager SoundManager
        {
            get
            {
                // Print hosts get a new NullSoundManager on every access, so nothing is played
                // while printing.
                if (MainWindowHost.IsPrint)
                {
                    var soundManager = new NullSoundManager();
                    return soundManager;
                }

                return _appMngr?.SoundManager;
            }
        }

        public MainWindow(IAppMngr appMngr, MpsContext projContext, IMainWindowHost mainWindowHost,
                          IAtomDC dc) : base(null)
        {
            _appMngr = appMngr;
            _mainWindowHost = mainWindowHost;
            _dc = dc;
            _projContext = projContext;
            if (_projContext != null)
            {
                // Links the context back to this window and listens for exclusive-execution
                // changes; the finalizer removes the listener.
                _projContext.MainWindow = this;
                _projContext.OnExecutingExclusiveChanged += ExecuteExclusiveChanged;
            }

            Capabilities = Capability.None;

            _modalStack = new Stack<ModalStackItem>();
            _msgWndState = null;

            PendingAbbreviation = null;
            PendingExpansion = null;

            _pageList = new PageList();
            // Seeds slot 0 with a null page so CurrentPage and ChangePage always have a slot to
            // read and write.
            _pageList.Add(new PageListItem(null, false, null));

            _sysKeyboardMngr = new SystemKeyboardManager(this);

            // Both timers are created stopped and post their Elapsed callbacks through a
            // SynchronizationContextInvoke wrapper. EnableAnimation starts and stops them
            // together, the animation timer at 250 ms and the recompute timer at 2000 ms.
            _animationTimer = new Timer() { Interval = _animationTickInterval };
            _animationTimer.SynchronizingObject = new SynchronizationContextInvoke(_animationTimer);
            _animationTimer.Elapsed += _animationTimer_Tick;
            _computeTimer = new Timer() { Interval = 2000 };
            _computeTimer.SynchronizingObject = new SynchronizationContextInvoke(_computeTimer);
            _computeTimer.Elapsed += _computeTimer_Tick;
        }

        private void ExecuteExclusiveChanged(AseContextList contextList, bool isExecutingExclusive)
        {
            // After Dispose the DC is null, so a late notification from the project context is
            // ignored.
            if (_dc == null)
            {
                return;
            }
            // When a script starts or stops running exclusively, the input method is reset and the
            // current mouse position is sent again, so hover state and cursor are worked out anew
            // without the mouse having moved.
            _mainWindowHost.ResetInputMethod();
            var point = _mainWindowHost.PointToClient(MouseState.Position);
            _mainWindow.ScreenToLocal(ref point);
            // OnMouseMove can use client coordinates, but OnMouseLeave needs screen coordinates
            _mainWindowHost.UpdateMousePosition(new MouseEventArgs(MouseState.MouseButtons, 0, point.X, point.Y, 0));
        }

        ~MainWindow()
        {
            // Removes the context subscription before Dispose(false), so the context no longer
            // calls back into this window.
            if (_projContext != null)
            {
                _projContext.OnExecutingExclusiveChanged -= ExecuteExclusiveChanged;
            }

            Dispose(false);
        }

        public bool ExecuteEvent(List<EventQueueItem> eventQueue)
        {
            // Returns false with no queue or no context; any result other than Error counts as
            // success and may fire OnExecuteSelectionEvent.
            if (eventQueue == null || ProjectContext == null) return false;
            if (ProjectContext.Execute(eventQueue) != AseUpdateResult.Error)
            {
                TryFireExecuteSelectionEvent(eventQueue);
                return true;
            }
            return false;
        }

        public bool ExecuteEvent(ScriptEvent atomEvent, EventObjectSetting[] settings)
        {
            if (ProjectContext == null) return false;
            return ProjectContext.Execute(atomEvent, settings) != AseUpdateResult.Error;
        }
        public object EvaluateEvent(ScriptEvent atomEvent, EventObjectSetting[] settings)
        {
            // Without a context the boxed value false is returned, which callers cannot tell apart
            // from a script that returned false.
            if (ProjectContext == null) return false;
            return ProjectContext.Evaluate(atomEvent, null, settings);
        }
        public object EvaluateExpression(string script, Atom srcAtom)
        {
            if (ProjectContext == null) return false;
            // The script is evaluated with srcAtom bound as its "this" object.
            return ProjectContext.Evaluate(script, null, new[] { new EventObjectSetting(EventObjectType.ThisObject, srcAtom) });
        }
        public void ExecuteProjectEvent(ScriptEventType type, MpsPage curPageRec)
        {
            switch (type)
            {
                case ScriptEventType.ProjectClose:
                    // Only ProjectClose is handled. Starting from the page's first parent, each
                    // enclosing MpsProject runs its valid close event, innermost first, and the
                    // walk stops at the first parent that is not a project.
                    if (curPageRec == null) return;
                    var parentFolder = curPageRec.FirstParent;
                    while (parentFolder != null)
                    {
                        var project = parentFolder as MpsProject;
                        if (project == null) break;

                        ScriptEvent projEvent = project.Events.GetValidEvent(type);
                        if (projEvent != null) ProjectContext.Evaluate(projEvent, project);
                        parentFolder = parentFolder.FirstParent;
                    }
                    break;
            }
        }
        public void ExecuteActivityEvent(ScriptEventType type, Page curPage, Page newPage)
        {
            switch (type)
            {
                case ScriptEventType.ActivityOpen:
                case ScriptEventType.ActivityClose:
                    // Only each page's immediate parent project is compared. Moving between pages
                    // of the same project, or between two pages with no project, runs nothing;
                    // going from project A to project B runs A's close event and B's open event,
                    // as ChangePage calls both types in turn.
                    MpsProject curProj = (curPage != null ? curPage.PageRecord.FirstParent : null) as MpsProject;
                    MpsProject newProj = (newPage != null ? newPage.PageRecord.FirstParent : null) as MpsProject;

                    if (curProj == newProj) return;
                    if (type == ScriptEventType.ActivityOpen && newProj != null)
                    {
						ScriptEvent newEvent = newProj.Events.GetValidEvent(type);
						// The open script receives the project's full path name as the activity
						// name.
						if (newEvent != null) ProjectContext.Evaluate(newEvent, newProj, new[] { new EventObjectSetting(EventObjectType.ActivityName, newProj.GetFullPathName()) });
						return;
					}
					if (type == ScriptEventType.ActivityClose && curProj != null)
					{
					    ScriptEvent curEvent = curProj.Events.GetValidEvent(type);
						if (curEvent != null) ProjectContext.Evaluate(curEvent, curProj, new[] { new EventObjectSetting(EventObjectType.ActivityName, curProj.GetFullPathName()) });
					}
					break;
                }
        }

        public void SetCaretRect(Atom atom, Rectangle rect)
        {
            // Only the focused atom may move the caret; requests from any other atom are ignored.
            if (atom == null || atom != _focus) return;

            bool rectChanged = _caretRect != rect;
            _caretRect = rect;

            AtomRenderer.ShowCaret(atom);

            // Listeners hear only real moves, although the caret is shown again on every call.
            if (rectChanged)
                CaretRectChanged?.Invoke(rect);
        }

        public bool ShowCaret(Atom atom)
        {
            return AtomRenderer.ShowCaret(atom);
        }

        public bool HideCaret(Atom atom)
        {
            return AtomRenderer.HideCaret(atom);
        }

        public bool ModalAdd(Atom atom, Color overlayColor)
        {
            // The whole window is invalidated so the overlay color is drawn, and the current focus
            // is stored in the stack item.
            if (atom == null)
                return false;
            Atom oldFocus = Focus;
            Invalidate();
            _modalStack.Push(new ModalStackItem(atom, oldFocus, overlayColor));
            return true;
        }

        public bool ModalRemove(Atom atom)
        {
            // Popping an empty stack counts as success, and only the top item can be removed;
            // asking for an atom below the top returns false and leaves the stack as it is.
            if (_modalStack.Count <= 0)
                return true;

            ModalStackItem item = _modalStack.Peek();
            if (atom != item.Atom)
                return false;

            _modalStack.Pop();

            Invalidate();

            return true;
        }
        public void Shutdown()
        {
            // Sounds and scripts stop before modals and the current page close, so no close
            // handler plays audio or starts new work. Persistent variables are saved last, in Use
            // mode only.
            _appMngr?.SoundManager?.HaltAllSounds();
            ProjectContext?.StopAll();
            CloseAllModals();
            ChangePage(null, true);
            // Save persistent vars
            if (_mainWindowHost.Mode == ApplicationMode.Use)
            {
                _projContext?.SaveAllPersistentVariables();
            }
        }

        public void CloseAllModals()
        {
            // close any system popups or display a warning dialog
            if (_modalStack == null || _modalStack.Count <= 0)
            {
                return;
            }

            var item = _modalStack.Peek();
            while (item != null)
            {
                Page page = item.Atom as Page;
                if (page == null || !page.OpenAsPopup)
                {
                    break;
                }

                // page.Close is expected to pop its own modal entry; the loop reads the new top
                // each time and stops once the stack is empty.
                page.Close();
                if (_modalStack.Count <= 0)
                {
                    break;
                }

                item = _modalStack.Peek();
            }
        }
        //------------ Page API -------------

        public Page PageOpen(string pagePath)
        {
            // The path is resolved relative to the project context, and a path that resolves to
            // nothing gives null.
            return PageOpenHelper(_projContext.GetPageRelative(pagePath), true);
        }

        public Page PageOpen(int pageID)
        {
            return PageOpenHelper(_projContext.GetPage(pageID), true);
        }

        public Page PopupOpen(string pagePath, Point offset, HorizontalJust hJust, VerticalJust vJust,
                              bool modal, Color overlayColor)
        {
            return PageOpenHelper(_projContext.GetPageRelative(pagePath), true, true, modal, overlayColor,
                                  offset, hJust, vJust);
        }

        public Page PopupOpen(int pageID, Point offset, HorizontalJust hJust, VerticalJust vJust,
                              bool modal, Color overlayColor)
        {
            return PageOpenHelper(_projContext.GetPage(pageID), true, true, modal, overlayColor,
                                  offset, hJust, vJust);
        }
        
        public void PageClose(Page page)
        {
            // A null page means the top page, normally the topmost popup. The close is dropped
            // when the save prompt is cancelled.
            if (page == null) page = _mainWindow.TopPage;
            if (page == null) return;
            if (!MaybeSavePage(page, false, true)) return;
            PageJustClose(page);
        }
    
        public bool ResetCurrentPage(bool resetSavedVars)
        {
            return ResetPage(CurrentPage, resetSavedVars);
        }

        public bool ResetPage(string pagePath, bool resetSavedVars)
        {
            MpsPage pageRec = _projContext.GetPageRelative(pagePath);
            // A page that is not currently open cannot be reset, and false is returned.
            if (pageRec == null) return false;
            Page page = FindPageOpen(pageRec.RecordID);
            return ResetPage(page, resetSavedVars);
        }
        
        public bool ResetPage(Page page, bool resetSavedVars)
        {
            if (page != null)
            {
                page.Reset(resetSavedVars);
                return true;
            }
            return false;
        }

        public int PageLoadFile(string path)
        {
            Page page = Page.LoadFile(this, path);
            // Gives -1 when the file cannot be loaded; the page is loaded but not opened.
            return page == null ? -1 : page.PageId;
        }

        public bool PageLoadFileAndOpen(string path)
        {
            Page page = Page.LoadFile(this, path);
            if (page == null) return false;
            return PageOpenHelper(page, true);
        }


        public Page PageImportAndOpen(string path, string name, MpsProject project)
        {
            Page page = Page.ImportFile(_mainWindow, path, name, project);
            if (page == null)
                return null;
            else if (PageOpenHelper(page, true))
            {
                // The UI is told about the new page, with -1 as the project id when there is no
                // project.
                _appMngr.AppUI.PageAdded(
                        page,
                        project != null ? project.RecordID : -1);
                return page;
            } 
            else return null;
        }

        /// <summary>
        /// Leaves the running activity: with confirm the app is asked to end run mode, which it
        /// may refuse; without, it exits, always with alwaysExit.
        /// </summary>
        public System.Threading.Tasks.Task ExitApplication(bool confirm, bool alwaysExit)
        {
            // The exit request is made synchronously and a completed task is returned right away.
            if (confirm)
                _appMngr.AppUI.TryExitRun();
            else
                _appMngr.AppUI.ExitApp(alwaysExit);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        // Calls the save helper
        public bool PageSave()
        {
            return PageSaveHelper(TopPage, false);
        }

        // Calls the save as helper with save as dialog.
        public bool PageSaveAs()
        {
            return PageSaveHelper(TopPage, true);
        }

        /// <summary>
        /// Dirty pages are saved in list order, and the first Cancel aborts with false. With
        /// removeUnsaved, pages still dirty afterwards that have never been stored anywhere
        /// (Location None) are closed without saving.
        /// </summary>
        public bool PageSaveAll(bool prompt, bool removeUnsaved, bool revertOnNoSave)
        {
            Page[] pages = GetDirtyPages();

            // Save pages
            for (int i = 0; i < pages.Length; ++i)
            {
                if (!MaybeSavePage(prompt, pages[i], revertOnNoSave, true))
                    return false;
            }

            if (removeUnsaved)
            {
                // Remove any pages that were not saved
                pages = GetDirtyPages();
                for (int i = 0; i < pages.Length; ++i)
                {
                    if (pages[i].Location == Page.PageLocation.None)
                        PageJustClose(pages[i]);
                }
            }

            _appMngr.AppUI.OnEditStatusChanged(this, false);
            return true;
        }

        public bool PageSaveAll(bool removeUnsaved, bool revertOnNoSave)
        {
            return PageSaveAll(true, removeUnsaved, revertOnNoSave);
        }

        public Page PageNewAndOpen(NewPageProps props, string fromPage)
        {
            // Page defaults (system theme subclass, no theme) are applied only to a blank page,
            // not to one built from another page.
            bool setDefaults = fromPage == null ? true : false;
            Page page = Page.NewPage(this, props, fromPage);
            if (!PageNewHelper(page, setDefaults))
                return null;

            return page;
        }

        public Page PageDuplicate(NewPageProps props, Page sourcePage)
        {
            // The copy is created but not opened or registered with the UI.
            Page page = Page.NewPage(this, props, sourcePage);
            return page;
        }

        public Page PageNewFileAndOpen(NewPageProps props, string fileName)
        {
            Page page = Page.NewFile(this, props, fileName, null);
            if (!PageNewHelper(page, true))
                return null;

            return page;
        }

        public bool PageRemove(int pageID)
        {
            MpsPage pageRec = _projContext.GetPage(pageID);
            if (pageRec == null) return false;
            return pageRec.RemoveFrom(pageRec.FirstParent);
        }

        public bool PageCloseAll()
        {
            return PageCloseAll(true, true);
        }

        public bool PageCloseAll(bool prompt, bool allowCancel)
        {
            // Save pages
            Page[] pages = GetDirtyPages();
            // Dirty pages are offered for saving first, and reverted when the user declines; a
            // Cancel stops everything before anything closes.
            for (int i = 0; i < pages.Length; ++i)
            {
                if (!MaybeSavePage(prompt, pages[i], true, allowCancel))
                    return false;
            }

            // Close all open pages
            pages = GetOpenPages();
            // Pages close from the last slot back to slot 0, so popups go before the page beneath
            // them.
            for (int i = pages.Length - 1; i >= 0; --i)
            {
                PageJustClose(pages[i]);
            }

            _appMngr.AppUI.OnEditStatusChanged(this, false);
            return true;
        }
        public bool IsPageOpen(int pageID)
        {
            return _pageList.Contains(pageID);
        }

        public Page FindPageOpen(int pageID)
        {
            PageListItem item = _pageList.Find(pageID);
            return item != null ? item.Page : null;
        }

        public Page FindPageOpen(MpsPage pageRec)
        {
            PageListItem item = _pageList.Find(pageRec);
            return item != null ? item.Page : null;
        }
        public bool EnsureOpenPage()
        {
            // Only reports whether a current page exists; it opens nothing.
            if (_mainWindow.CurrentPage == null)
            {
                return false;
            }
            return true;
        }

        // Saves a page if it has been modified presenting the user with a save
        // dialog.
        public bool MaybeSavePage(Page page, bool revertOnNoSave, bool allowCancel)
        {
            return MaybeSavePage(true, page, revertOnNoSave, allowCancel);
        }

        // Saves a page if it has been modified presenting the user with a save
        // dialog.
        public bool MaybeSavePage(bool prompt, Page page, bool revertOnNoSave, bool allowCancel)
        {
            // Nothing to save counts as success, so callers go on.
            if (page == null) return true;

            // In Design mode any in-place edit still open is committed first, so its text is part
            // of the page before IsDirty is checked.
            if (Mode == ApplicationMode.Design &&
                _appMngr != null &&
                _appMngr.AppUI != null &&
                _appMngr.AppUI.CurrentWindow != null)
            {
                _appMngr.AppUI.CurrentWindow.CompleteOpenEditInPlace(true);
            }

            if (!page.IsDirty) return true;

            QueryResult res;
            // The prompt is shown only in Design mode. Use mode returns true without saving, so
            // runtime changes are never written here. Design mode without a prompt saves as if the
            // user had answered Yes.
            if (prompt && Mode == ApplicationMode.Design)
            {
                res = _appMngr.AppUI.QuerySavePage(page, allowCancel);
            }
            else if (Mode == ApplicationMode.Use)
            {
                return true;
            }
            else
            {
                res = QueryResult.Yes;
            }
            switch (res)
            {
                // Cancel is the only answer that makes callers stop; No goes on, with the page
                // reverted only when asked.
                case QueryResult.Cancel:
                    // Eject!
                    return false;
                case QueryResult.No:
                    if (revertOnNoSave) page.Revert();
                    break;
                case QueryResult.Yes:
                    return PageSaveHelper(page, false);
            }

            return true;
        }

        private bool MaybeSaveCurrentPage()
        {
            return MaybeSavePage(CurrentPage, false, true);
        }

        private void PageJustClose(Page page)
        {
            // With no page given, the top page is closed.
            if (page == null)
            {
                page = _mainWindow.TopPage;

                if (page == null)
                    return;
            }

            if (page == _mainWindow.CurrentPage)
            {
                // The current page is first detached through ChangePage, which clears focus and
                // empties slot 0, and the UI is told the edit status changed.
                ChangePage(null, true);
                _appMngr.AppUI.OnEditStatusChanged(this, true);
            }

            page.Close();
            Invalidate();
        }

        private bool PageSaveHelper(Page page, bool saveAs)
        {
            if (page == null) return false;
            bool ret = false;

            // Save As, or a page never stored, asks the UI for a name. A file page is saved as a
            // file; any other page goes to the project through SaveAsPage, which returns the page
            // object to use from then on, or null on failure.
            if (saveAs || page.Location == Page.PageLocation.None)
            {
                SavePageData data = new SavePageData();
                if (_appMngr.AppUI.QueryPageName(page, saveAs, data) == QueryResult.Yes)
                {
                    if (page.Location == Page.PageLocation.File)
                    {
                        ret = Page.SaveAsFile(page, data.PageName, false);
                    }
                    else
                    {
                        page = Page.SaveAsPage(this, page, data.PageName, data.ProjectID, data.OverWrite);
                        ret = (page != null);
                    }
                    if (page != null)
                        page.IsDirty = false;

                    // A page stored as a file is reported as updated, and a page saved into a
                    // project is reported as added under the chosen project id.
                    if (ret)
                    {
                        if (page.Location == Page.PageLocation.File)
                        {
                            _appMngr.AppUI.PageUpdated(page);
                        }
                        else
                        {
                            _appMngr.AppUI.PageAdded(page, data.ProjectID);
                        }

                    }
                }
            }
            else
            {
                // A page that already has a location is saved in place without any name prompt.
                page.Save();
                _appMngr.AppUI.PageUpdated(page);
                ret = true;
            }

            _appMngr.AppUI.OnEditStatusChanged(this, false);
            return ret;
        }

        private bool PageNewHelper(Page page, bool setDefaults)
        {
            if (page == null)
                return false;
            // The current page gets a chance to be saved first, and cancelling abandons the new
            // page.
            if (!MaybeSaveCurrentPage())
                return false;

            if (setDefaults)
            {
                page.Theme = null;
                page.SubClassId = new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0);
            }

            if (!PageOpenHelper(page, true))
            {
                return false;
            }

            // An unnamed new page is marked dirty, so closing or saving it later leads to a name
            // prompt.
            if (String.IsNullOrEmpty(page.Name))
                page.IsDirty = true;

            return true;
        }

        private Page PageOpenHelper(MpsPage pageRec, bool addToHistory)
        {
            return PageOpenHelper(pageRec, addToHistory, false, false, Color.Black,
                                  new Point(0, 0), HorizontalJust.Center, VerticalJust.Center);
        }

        private Page PageOpenHelper(MpsPage pageRec, bool addToHistory,
                                    bool openAsPopup, bool modalPopup,
                                    Color overlayColor,
                                    Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            // A record that resolved to nothing opens nothing and gives null.
            if (pageRec == null) return null;

            Page page = FindPageOpen(pageRec.RecordID);
            // Opening a page that is already open reuses it, resetting its state (saved variables
            // kept) and repainting it. A popup request skips this reuse, so it always loads a new
            // instance from the record.
            if (page != null && !openAsPopup)
            {
                page.Reset(false);
                page.Invalidate();
                return page;
            }
            if (!MaybeSaveCurrentPage()) return null;
            page = Page.OpenPage(this, pageRec);
            return DoPageOpen(page, addToHistory, openAsPopup, modalPopup, overlayColor,
                              offset, hJust, vJust) ? page : null;
        }

        public bool PageOpen(Page page, bool addToHistory)
        {
            return PageOpenHelper(page, addToHistory);
        }
        private bool PageOpenHelper(Page page, bool addToHistory)
        {
            // A page object already in the page list counts as opened, with no save prompt and no
            // change.
            if (page == null) return false;
            {
                if (_pageList.Contains(page))
                    return true;
            }

            if (!MaybeSaveCurrentPage()) return false;

            return DoPageOpen(page, addToHistory, false, false, Color.Black, new Point(0, 0),
                              HorizontalJust.Center, VerticalJust.Center);
        }

        private bool DoPageOpen(Page page, bool addToHistory, bool openAsPopup,
                                bool modalPopup, Color overlayColor,
                                Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            if (page == null) return false;

            // Popups are handed to the page to show itself; a normal page replaces the current
            // page and unloads the one it replaces.
            if (openAsPopup)
            {
                page.ShowPopup(modalPopup, overlayColor, offset, hJust, vJust);
            }
            else // Open as Page
            {
                page.Position = new Point(0, 0);
                ChangePage(page, true);
                // In Use mode the new page is pushed onto the context's history only when
                // addToHistory is set. Back and forward navigation pass false so that moving
                // through history does not add to it.
                MpsPage pageRec = addToHistory && CurrentPage != null ? CurrentPage.PageRecord : null;

                if (Mode == ApplicationMode.Use)
                {
                    if (pageRec != null)
                        _projContext.PushPage(pageRec);
                }
            }

            // The UI is told the edit status changed after every successful open, popup or page.
            _appMngr.AppUI.OnEditStatusChanged(this, true);
            return true;
        }

        public void ChangePopup(Page popup, Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            PageListItem item = _pageList.Find(popup);
            if (item == null) return;
            // The placement is stored in the popup's list item so ScalePopups can apply it again
            // after a window resize.
            item.Offset = offset;
            item.HJust = hJust;
            item.VJust = vJust;
            popup.SetPosition(offset, hJust, vJust);
        }

        public bool InternalPopupAdd(Page popup, bool modal, Color overlayColor,
                                    Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            // While any modal is active, a new popup is made modal too, so it can take input above
            // the existing modal.
            if (_modalStack.Count > 0 && !modal)
                modal = true;

            // A popup that sticks out of the window is shrunk to fit it, and never enlarged (max
            // scale 1.0).
            if (!BoundingBox.Contains(popup.ScreenRect))
            {
                FitPage(popup, 1.0f, hJust, vJust);
            }

            OnPopupChanged(popup, true);
            // The list item remembers the focus from before the popup was added; PopupRemove later
            // uses it to restore focus.
            PageListItem item = _pageList.Add(popup, modal, Focus, offset, hJust, vJust);
            if (item == null) return false;

            Page prevFocusedPage = _focus?.PageOf();
            if (item.Modal)
                popup.ModalStart(overlayColor);
            // Adding the child runs DiscoverTextFocus, which may move focus into the popup.
            AddPopupChild(popup);
            Page focusedPage = _focus?.PageOf();

            if (!modal)
            {
                // As && binds tighter than ||, a non-modal popup hands focus back to the
                // remembered atom when nothing is focused, or when focus moved to another atom on
                // the same page as before. Focus that moved into a different page, such as the
                // popup, is left alone.
                if (_focus == null || prevFocusedPage == focusedPage && _focus != item.PrevFocus)
                {
                    Focus = item.PrevFocus;
                }
            }

            // Any saved message-window state is dropped, so RefreshPage does not push old page
            // text into the popup.
            _msgWndState = null;
            RefreshPage(popup);
            if (_mainWindowHost.Mode == ApplicationMode.Use)
            {
                popup.HandleEvent(ScriptEventType.PageOpen, new[] { new EventObjectSetting(EventObjectType.ThisObject, popup) });
            }

            _mainWindowHost?.ResetInputMethod();
            return true;
        }

        public bool PopupRemove(Page popup)
        {
            if (_pageList == null) return false;
            PageListItem item = _pageList.Find(popup);
            if (item == null) return false;
            bool modal = item.Modal;
            Atom prevFocus = item.PrevFocus;
            // A modal popup that refuses to end its modal state stays open and in the list.
            if (modal && !popup.ModalEnd()) return false;
            if (!_pageList.Remove(item)) return false;

            if (_mainWindowHost != null && _mainWindowHost.Mode == ApplicationMode.Use)
            {
                // The PageClose script runs while the popup is still attached.
                popup.HandleEvent(ScriptEventType.PageClose,
                    new[] { new EventObjectSetting(EventObjectType.ThisObject, popup) }, true);
            }

            Atom curFocus = _focus;
            Page curFocusedPage = _focus?.PageOf();
            popup.Parent.RemoveChild(popup);
            
            Page newFocusedPage = _focus?.PageOf();
            Atom newFocus = _focus;
            Atom choosenFocus = prevFocus;
            // If focus was on the same page before and after the popup left but moved to another
            // atom during removal, the atom focused before removal is restored instead of the one
            // the list item remembered.
            if (curFocusedPage != null && curFocusedPage == newFocusedPage && curFocus != _focus)
            {
                // If _focus has not already changed and the popup
                // will still have focus after the popup closes, then
                // activate the previous focus if the popup was modal.
                choosenFocus = curFocus;
            }
            if (_focus == null && newFocus != null)
            {
                choosenFocus = newFocus;
            }
            // Setting Focus runs the full swap, so a refused focus leaves nothing focused.
            Focus = choosenFocus;

            if (popup.Visible)
                popup.Invalidate();

            // Prediction buttons are scanned again, as the removed popup may have held some.
            ResetPrediction();
            OnPopupChanged(popup, false);
            return true;
        }

        public void ClosePopup()
        {
            Page page = TopPage;
            // Only the topmost slot is closed, and only when it is a popup; a page in that slot is
            // left open.
            if (page != null && page.OpenAsPopup)
            {
                page.Close();
            }
        }

        public void CloseAllPopups()
        {
            // Modal popups close first. The loop then ends only when no popup remains in the page
            // list, so each Close must remove its popup from that list.
            CloseAllModals();
            Page popup;
            while ((popup = FindOpenPopup()) != null)
            {
                popup.Close();
            }
        }
        public void RefreshPage(Page page)
        {
            // Prediction is held off while a saved message-window state is restored, so restoring
            // text does not trigger predictions, then the predictor scans this window for
            // prediction buttons again.
            if (ThePredictor != null)
                ThePredictor.SuspendPrediction();

            if (Mode != ApplicationMode.Design && _msgWndState != null)
            {
                // The saved state goes to the focused message window or, if none, to the page's
                // own; it is kept for later if neither accepts state.
                MessageWindow msgWnd = MsgWnd ?? page.FindMessageWindow();
                if (msgWnd != null && msgWnd.GetsOrSetsState())
                {
                    msgWnd.SetState(_msgWndState);
                    _msgWndState = null;
                }
            }
            if (ThePredictor != null)
            {
                ThePredictor.FindButtons(this);
                ThePredictor.ResumePrediction();
            }

            // The page's embedded code is run again so computed values match the restored state.
            page.RecomputeEmbeddedCode();

            if (MsgWnd != null && Mode != ApplicationMode.Design)
                MsgWnd.UpdatePredictors();
        }

        public void DiscoverTextFocus()
        {
            // First: look for a message window.

            MessageWindow msgWnd = null;

            // Focus is cleared first, so the final assignment always runs the whole focus swap
            // even when the same atom is chosen again.
            Focus = null;
            // First pass: slots from the top down, taking the first message window that is
            // focusable, accepts focus now and is visible.
            for (int i = _pageList.Count - 1; i >= 0 && msgWnd == null; --i)
            {
                Page page = _pageList[i].Page;
                if (page != null)
                {
                    msgWnd = page.FindMessageWindow();

                    if (msgWnd != null)
                    {
                        if (!msgWnd.HasCapability(Capability.Focusable) || 
                            !msgWnd.AcceptsFocusNow() || !msgWnd.Visible)
                        {
                            msgWnd = null;
                        }
                    }

                    // Below a modal page nothing is searched while a system dialog is up, so focus
                    // cannot fall to a window hidden behind it.
                    if (page.Modal)
                    {
                        if (this.InSystemDialog())
                            break;
                    }
                }
            }

            if (msgWnd == null)
            {
                // Second: look for a message window not on a page
                // (like the MsgWnd that's a part of a ButtonPanel)

                foreach (Atom child in _children)
                {
                    if (msgWnd != null) break;

                    if (child is MessageWindow)
                    {
                        msgWnd = (MessageWindow)child;

                        if (!msgWnd.HasCapability(Capability.Focusable) || !msgWnd.AcceptsFocusNow() || 
                            !msgWnd.Enabled || !msgWnd.Visible)
                        {
                            msgWnd = null;
                        }
                    }
                }
            }

            if (msgWnd != null)
            {
                Focus = msgWnd;
                return;
            }

            // Third: look for an atom on the top page that has focus.
            // If there is no atom, focus the top page, else no focus

            Page topPage = TopPage;

            if (topPage == null)
            {
                Focus = null;
                return;
            }

            Atom oldFocus = null;

            // Third pass: the first child of the top page that is focusable, enabled, visible and
            // not a message window. If none, the page itself when it is focusable; otherwise focus
            // stays null.
            System.Collections.ObjectModel.ReadOnlyCollection<Atom> pageChildren = topPage.Children;
            for (int i = 0; i < pageChildren.Count; ++i)
            {
                if ((pageChildren[i].Capabilities & Capability.Focusable) != 0 &&
                    pageChildren[i].Enabled && pageChildren[i].Visible &&
                    pageChildren[i].GetType() != typeof(MessageWindow))
                {
                    oldFocus = pageChildren[i];
                    break;
                }
            }

            if (oldFocus == null && topPage.HasCapability(Capability.Focusable))
            {
                Focus = topPage;
                return;
            }

            Focus = oldFocus;
        }

        public void EnableAnimation(bool doEnable)
        {
            // Both timers start and stop together; OnModeChanged enables them only in Use mode.
            if (_animationTimer != null)
                _animationTimer.Enabled = doEnable;
			if (_computeTimer != null)
			    _computeTimer.Enabled = doEnable;
		}
        public bool InSystemDialog()
        {
            if (_modalStack.Count > 0)
            {
                // Any item on the modal stack that is a SystemPopup, or whose type name is
                // "ButtonPanel", counts as a system dialog.
                foreach (ModalStackItem item in _modalStack)
                {
                    if (item != null)
                    {
                        if (item.Atom is SystemPopup ||
                            item.Atom.GetType().Name == "ButtonPanel")
                        {
                            return true;
                        }
                    }
                }
            }
            else if (MainWindowHost is ISysPopupHost)
            {
                return true;
            }

            return false;
        }
        public void ToggleChatMode()
        {
            MessageWindow msgWnd = this.MsgWnd;
            if (msgWnd == null)
            {
                // With no focused message window, the current page's message window is toggled
                // instead.
                if (this.CurrentPage == null)
                    return;
                msgWnd = this.CurrentPage.FindMessageWindow();
            }

            if (msgWnd != null)
                msgWnd.ToggleChatMode();
        }
        public bool IsAtomObscured(Atom atom, Rectangle rect)
        {
            Page page = atom.PageOf();
            if (page == null)
                return false;
	        bool bFoundPage = false;
            // An empty rectangle means the atom's whole screen rectangle is tested.
            if (rect == Rectangle.Empty)
                rect = atom.ScreenRect;

            // Children after the atom's page in _children lie above it. The first of them that
            // intersects the rectangle and is not a SystemPopup makes the atom obscured; atoms
            // without a page are never obscured.
            foreach (Atom currentAtom in _children)
            {
                if (bFoundPage)
                {
                    if (!currentAtom.ScreenRect.IntersectsWith(rect))
                        continue;

                    if (currentAtom is SystemPopup)
                        continue;

                    return true;
                }
                else if (currentAtom == page)
                {
                    bFoundPage = true;
                }
            }

            return false;
        }
        public void ResetPrediction()
        {
            // Prediction is switched on in Use mode and off otherwise, then buttons are scanned
            // again and the previous prediction history is cleared.
            SetPredictionState();

            if (ThePredictor != null)
            {
                ThePredictor.FindButtons(this);
                ThePredictor.ClearPrevious();
            }

            if (MsgWnd != null)
                MsgWnd.UpdatePredictors();
        }

        public Page[] GetOpenPages()
        {
            return GetPageList(false);
        }

        public Page[] GetDirtyPages()
        {
            return GetPageList(true);
        }

        public bool HasDirtyPages()
        {
            if (_pageList == null) return false;

            // The null check keeps this usable after Dispose.
            foreach (PageListItem item in _pageList)
            {
                if (item.Page != null && item.Page.IsDirty)
                    return true;
            }
            return false;
        }
        public void InsertMsgWndText(string text, string textToSpeak)
        {
            MessageWindow msgWnd = GetTextInsertionWindow();
            // Nothing happens without an enabled focused message window or with empty text.
            if (msgWnd == null || text == null || text.Length <= 0)
                return;

            PreMsgWndInsert(msgWnd, textToSpeak);
            msgWnd.DoInsertText(text, false);
            // Plain text insertion speaks textToSpeak and then adds a smart space with speech on.
            PostMsgWndInsert(msgWnd, true, true);
        }

        /// <summary>
        /// performs various functions for what must be done before a MsgWnd, 
        /// including suspending prediction, opening an undo frame, 
        /// making a predicion list or speech, and setting SuppressSpeech to true.
        /// </summary>
        /// <param name="msgWnd">The target message window</param>
        /// <param name="textToSpeak">Speech, if any.  If null, speech must be done later.</param>
        public void PreMsgWndInsert(MessageWindow msgWnd, string textToSpeak)
        {
            if (ThePredictor != null) 
                ThePredictor.SuspendPrediction();
            msgWnd.OpenUndoFrame();
            if (textToSpeak != null)
                msgWnd.EntrySpeakStemPlusText(textToSpeak);
            // Speech stays off during the insert itself and is switched back on only by
            // PostMsgWndInsert.
            msgWnd.SuppressSpeech = true;
        }

        /// <summary>
        /// handle the response phase after a message window insert or delete action. 
        /// The do, redo, undo, and helper actions will not call this method, and receives a bypass indicator.
        /// </summary>
        /// <param name="msgWnd"></param>
        public void PostMsgWndInsert(MessageWindow msgWnd, bool doAddSpace, bool speakWithSpace)
        {
            if (doAddSpace)
            {
                // With speakWithSpace, speech is on before the smart space is added, so adding the
                // space can trigger speech; otherwise the space is added silently. In both cases
                // speech ends up switched back on.
                if (speakWithSpace)
                    msgWnd.SuppressSpeech = false;
                msgWnd.SmartAddSpace();
                msgWnd.SuppressSpeech = false;
            }
            else
                msgWnd.SuppressSpeech = false;
            // Closing the undo frame here puts the insertion and any added space into the same
            // frame opened by PreMsgWndInsert, and prediction resumes only after that.
            msgWnd.CloseUndoFrame();
            ThePredictor?.ResumePrediction();
            msgWnd.UpdatePredictors();
        }

        internal MessageWindow GetTextInsertionWindow()
        {
            // Only the focused message window, and only while it is enabled, takes inserted text.
            return ((this.MsgWnd != null) && (this.MsgWnd.Enabled)) ? this.MsgWnd : null;
        }

        public void InsertMsgWndKey(string text)
        {
            MessageWindow msgWnd = GetTextInsertionWindow();
            if (msgWnd == null || text == null || text.Length <= 0) return;
            if (ThePredictor != null) ThePredictor.SuspendPrediction();
            // A key is spoken at once only when it contains whitespace or sentence punctuation:
            // "a" is inserted silently, while " " or "." is spoken with the current stem.
            string textToSpeak = HasWhiteSpaceOrPunc(text) ? text : null;
            PreMsgWndInsert(msgWnd, textToSpeak);
            msgWnd.DoInsertText(text, true);
            PostMsgWndInsert(msgWnd, false, true);
        }

        private bool HasWhiteSpaceOrPunc(string text)
        {
            if (text == null) return false;
            for (int i = 0; i < text.Length; ++i)
            {
                char ch = text[i];
                // Whitespace, end-of-sentence characters and mid-sentence characters count as
                // separators.
                if (Char.IsWhiteSpace(ch) ||
                    LWDataManager.IsEndSentenceCharacter(ch) ||
                    LWDataManager.IsMidSentenceCharacter(ch))
                    return true;
            }
            return false;
        }

        public void InsertMsgWndSymbol(SymbolReference symbolRef, string text,
            bool bPreSelectStem, bool bPostSmartAddSpace,
            string soundFile, string speechText)
        {
            MessageWindow msgWnd = GetTextInsertionWindow();
            if (msgWnd == null) return;
            // A null text becomes empty, so a symbol can be inserted with no label.
            if (text == null) text = "";
            if (bPreSelectStem)
            {
                // With bPreSelectStem, the partly typed word is selected and deleted, so the
                // symbol replaces it.
                msgWnd.SelectStem(false);
                msgWnd.DeleteSelection();
            }
            // The speech text always gets a trailing space, so a null speechText speaks as a
            // single space.
            PreMsgWndInsert(msgWnd, speechText + " ");
            // Without a symbol reference plain text is inserted; with one a button carrying sound
            // and speech is inserted.
            if(symbolRef == null)
                msgWnd.InsertText(text);
            else
                msgWnd.InsertButton(text, symbolRef, soundFile, speechText);
            PostMsgWndInsert(msgWnd, bPostSmartAddSpace, false);
        }

        public void InsertMsgWndPredictorWord(string text)
        {
            MessageWindow msgWnd = GetTextInsertionWindow();
            if (msgWnd == null || text == null || text.Length <= 0) return;
            // The predicted word is spoken when entered, and a smart space is added after it with
            // speech on.
            PreMsgWndInsert(msgWnd, text);
            msgWnd.InsertPrediction(text);
            PostMsgWndInsert(msgWnd, true, true);
        }

        public void InsertMsgWndPredictorPhrase(string text)
        {
            MessageWindow msgWnd = GetTextInsertionWindow();
            if (msgWnd == null || text == null || text.Length <= 0) return;
            // A phrase is spoken as a whole first; Pre is then given null so it speaks nothing
            // more, and the space is added here, so Post is told not to add another.
            msgWnd.EntrySpeakText(text);
            PreMsgWndInsert(msgWnd, null);
            msgWnd.InsertPhrasePrediction(text);
            msgWnd.SmartAddSpace();
            PostMsgWndInsert(msgWnd, false, true);
        }

        public bool UseKeyboardPageForInput(bool evenIfNoSystemDialog, bool promptIfOpen)
        {
            return false;
        }

        public bool DoSymbolButtonTextInsertion(bool checkPreference, string text)
        {
            if (checkPreference)
            {
                // With checkPreference, a focused message window that does not symbolate turns
                // symbol insertion off.
                if (this.MsgWnd != null && !this.MsgWnd.Symbolate)
                    return false;
            }

            // Symbol insertion is also refused while a system keyboard is open or when the text
            // holds characters a button label cannot hold.
            if (this.KeyboardManager.IsSystemKeyboardOpen())
                return false;

            if (MessageWindow.ContainsIllegalButtonText(text))
                return false;

            return true;
        }
        public void OpenHomePage()
        {
            LWDataManager.Settings.GetString("HomePage");
        }

        public bool PopupVideo(string videoId, int margin, Color overlayColor)
        {
            // A new video popup is made and shown each call, sized by a margin or, in the overload
            // below, by an explicit rectangle; the result is always true.
            VideoPopup popup = new VideoPopup(this, videoId);
            popup.ShowDialog(overlayColor, margin);
            return true;
        }
        public bool PopupVideo(string videoId, Rectangle rect, Color overlayColor)
        {
            VideoPopup popup = new VideoPopup(this, videoId);
            popup.ShowDialog(overlayColor, rect);
            return true;
        }

        public void OpenVideoPopup(string file)
        {
            // An already open player dialog page is reused; otherwise the app manager supplies a
            // system dialog.
            IVideoPlayerDialog videoDlg = FindVideoPlayerDialog();
            if (videoDlg == null)
            {
                videoDlg = _appMngr.GetSystemDialog<IVideoPlayerDialog>(this);
            }

            videoDlg.PlayFile(file);
            videoDlg.ShowDlg();
        }

        public void NextPage()
        {
            // Next, previous, first and last all open through PageOpenHelper with history
            // recording on, and do nothing when the context returns no record.
            MpsPage pageRec = _projContext.PageNext();
            if (pageRec != null)
            {
                PageOpenHelper(pageRec, true);
            }
        }

        public bool HasNextPage()
        {
            return _projContext.PageNext() != null;
        }

        public void PreviousPage()
        {
            MpsPage pageRec = _projContext.PagePrevious();
            if (pageRec != null)
            {
                PageOpenHelper(pageRec, true);
            }
        }

        public bool HasPreviousPage()
        {
            return _projContext.PagePrevious() != null;
        }
        public void FirstPage()
        {
            MpsPage pageRec = _projContext.PageFirst();
            if (pageRec != null)
            {
                PageOpenHelper(pageRec, true);
            }
        }

        public void LastPage()
        {
            MpsPage pageRec = _projContext.PageLast();
            if (pageRec != null)
            {
                PageOpenHelper(pageRec, true);
            }
        }

        public bool GoBackPage()
        {
            // Back and forward open without recording history, so the history cursor is not
            // disturbed; a missing record gives false.
            MpsPage pageRec = _projContext.PageBack();
            return PageOpenHelper(pageRec, false) != null;
        }

        public bool GoForwardPage()
        {
            MpsPage pageRec = _projContext.PageForward();
            return PageOpenHelper(pageRec, false) != null;
        }

        public bool HasPageBack()
        {
            return _projContext.HasPageBack();
        }

        public bool HasPageForward()
        {
            return _projContext.HasPageForward();
        }
        public void ProjectOpen(string projectPath)
        {
            MpsProject proj = _projContext.GetProjectRelative(projectPath);
            if (proj != null)
            {
                // A project opens at its first page; an unknown path or an empty project does
                // nothing.
                MpsPage pgRec = proj.FirstPage();
                if (pgRec != null)
                {
                    PageOpenHelper(pgRec, true);
                }
            }
        }

        public void ProjectReset(string projectPath, bool resetChildren, bool resetSavedVars)
        {
            MpsProject proj = _projContext.GetProjectRelative(projectPath);
            if (proj != null)
            {
                // resetChildren picks ResetAllVariables over ResetVariables; resetSavedVars is
                // passed on to whichever is called.
                if (resetChildren)
                {
                    proj.ResetAllVariables(resetSavedVars);
                }
                else
                {
                    proj.ResetVariables(resetSavedVars);
                }
            }
        }

        public void ProjectComplete()
        {
            // Sends a fixed performance-event XML document whose event type is Complete.
            AppMngr.PerfEventMngr.SendEvent("<PerformanceEvents><PerformanceEvent><EventType>Complete</EventType></PerformanceEvent></PerformanceEvents>");
        }

        public void OnPaint(PaintEventArgs e)
        {
            // Clipping is reset and the DC's client space set to the paint clip rectangle before
            // the tree is drawn.
            _dc.ResetClipping();
            _dc.SetClientSpace(null, e.ClipRectangle);
            if (BlockDrawing)
            {
                Draw(_dc);
            }
            else
            {
                Draw(_dc);
            }
        }

        public bool IsFitPage()
        {
            return _fitPage;
        }
        public void FitCurrentPage()
        {
            // The fit flag is set even when there is no current page, so a page opened later is
            // fitted too; the scale has no upper limit.
            _fitPage = true;
            Page curPage = CurrentPage;
            if (curPage == null) return;
            FitPage(curPage, float.MaxValue, HorizontalJust.Center, VerticalJust.Center);
        }

        private void FitPage(Page pg, float maxScale, HorizontalJust hJust, VerticalJust vJust)
        {
            Point offset = new Point();

            // CalcFitScale gives one uniform scale. A negative value falls back to 1 and anything
            // over maxScale is clamped, so popups passed 1.0 only ever shrink.
            PointF scale = (PointF)(CalcFitScale(pg.BoundingBox.Size, Size, out offset));
            
            if (scale.X < 0.0f)
                scale.X = 1.0f;
            else if (scale.X > maxScale)
                scale.X = maxScale;
            
            if (scale.Y < 0.0f)
                scale.Y = 1.0f;
            else if (scale.Y > maxScale)
                scale.Y = maxScale;

            // The scaled page rectangle is justified within the window's bounding box and applied
            // as the page transform. Example: 800x600 at scale 1.5 gives a 1200x900 rectangle,
            // which is then placed by hJust and vJust.
            Rectangle rect = new Rectangle(0, 0, (int)(pg.Size.Width * scale.X), (int)(pg.Size.Height * scale.Y)); 
            PelteMex.Core.Common.JustifyRect(new Point(0, 0), hJust, vJust, BoundingBox, ref rect);
            pg.SetTransform(rect.Location, scale, null, new Point(0, 0), null);
            Invalidate();
        }

        public void ScaleCurrentPage(PointF scale)
        {
            // An explicit scale turns fitting off, so later resizes only re-center the page at
            // this scale.
            _fitPage = false;
            Page curPage = CurrentPage;
            if (curPage == null) return;
            if (scale != curPage.Scale)
                curPage.Scale = scale;
            CenterPage();
        }

        //---------- Atom Overrides ---------------

        public override void OnTransformChanged(AtomTransformType type)
        {
            // A size change resizes the DC, tells the host, and re-fits or re-centers the current
            // page and popups.
            if ((type & AtomTransformType.Size) != 0)
            {
                _dc.Resize(Size);
                _mainWindowHost.OnAtomTransFormTypeSizeChanged(_dc);
                DoFitPage();
            }

            base.OnTransformChanged(type);
        }

        /// <summary>
        /// Invalidating the window means invalidating its whole local rectangle.
        /// </summary>
        public override void Invalidate() { Invalidate(LocalRect); }

        public override void Invalidate(Rectangle rect)
        {
            // While suspended, invalidated areas are merged into one union rectangle and nothing
            // reaches the host until ResumeDrawing.
            if (_suspendDrawingCount > 0)
            {
                if (_suspendRect.IsEmpty)
                    _suspendRect = rect;
                else
                    _suspendRect = Rectangle.Union(_suspendRect, rect);
            }
            else if (_mainWindowHost != null)
            {
                // Outside a suspension the area grows by one pixel on each side before going to
                // the host: (10,10,20,20) becomes (9,9,22,22).
                rect.Inflate(1, 1);
                _mainWindowHost.Invalidate(rect);
            }
        }

        /// <summary>
        /// While set, child transform changes are neither passed to the host nor used to rescale
        /// popups; DoFitPage sets it around its own transform changes.
        /// </summary>
        private bool _suspendNotification;
        /// <summary>
        /// Guards against re-entry: ScalePopup may call FitPage, which changes the popup transform
        /// and calls OnChildTransformChanged again.
        /// </summary>
        private bool _inRescalePopup;
        private void RescalePopup(Page page)
        {
            if (_inRescalePopup) return;
            if (page == null) return;
            if (!page.OpenAsPopup) return;
            try
            {
                _inRescalePopup = true;
                PageListItem item = _pageList.Find(page);
                if (item != null)
                    ScalePopup(item);
            }
            finally
            {
                _inRescalePopup = false;
            }
        }

        public override void OnChildTransformChanged(Atom child, AtomTransformType type)
        {
            // Every child transform change is passed to the host, and a popup page is placed and
            // fitted again.
            if (_suspendNotification) return;
            _mainWindowHost.OnChildTransformChanged(child, type);
            RescalePopup(child as Page);
        }

        public void SuspendNotification()
        {
            _suspendNotification = true;
        }

        public void ResumeNotification()
        {
            _suspendNotification = false;
            // The flag is a plain bool, not a count, and resuming reports one size change for the
            // current page so the host catches up on what was held back.
            OnChildTransformChanged(CurrentPage, AtomTransformType.Size);
        }

        //---------- Private Helpers ------------

        private bool OnMouseEvent(MouseActionType type, AtomMouseArgs atomArgs, MouseEventArgs origArgs)
        {
            // Subscribers are called one by one in invocation order, and the first that returns
            // true stops the rest and reports the event handled.
            if (MouseAction == null) return false;
            Delegate[] tgts = MouseAction.GetInvocationList();
            if (tgts == null || tgts.Length == 0) return false;
            foreach (Delegate del in tgts)
            {
                if (((MouseActionEvent)del).Invoke(type, atomArgs.atom, atomArgs.e, origArgs))
                    return true;
            }
            return false;
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            AtomMouseArgs data = GetAtomMouseArgs(e, HitTestContext.MouseDown);
            // The MouseAction hook sees the event first, and a handled event reaches no atom.
            if (OnMouseEvent(MouseActionType.Down, data, e)) return;

            if (data.atom != null && data.atom != this)
            {
                // A focusable atom takes focus before its OnMouseDown runs, so the handler already
                // sees itself focused.
                if ((data.atom.Capabilities & Capability.Focusable) != 0 && !data.atom.Focus)
                    Focus = data.atom;
                data.atom.OnMouseDown(data.e);
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            AtomMouseArgs data = GetAtomMouseArgs(e, HitTestContext.MouseMove);
            if (OnMouseEvent(MouseActionType.Move, data, e)) return;

            // When the hit atom changes, the old one gets OnMouseLeave and the new one
            // OnMouseEnter; moving over empty space resets the cursor to the default.
            if (_prevMouseAtom != data.atom)
            {
                if (_prevMouseAtom != null)
                    _prevMouseAtom.OnMouseLeave();

                AtomCursor cursor = Cursor;
                AtomCursor newCursor = cursor;

                if (data.atom != null)
                {
                    bool isMouseInSelectionArea = false;
                    // The new atom may change the cursor through ClientCursor, and the host cursor
                    // is written only when the result differs from the current one.
                    data.atom.ClientCursor(data.e.Location, false, ref cursor, ref isMouseInSelectionArea);
                    data.atom.OnMouseEnter(e);
                }
                else
                {
                    cursor = AtomCursors.Default;
                }

                if (cursor != newCursor)
                    Cursor = cursor;

                _prevMouseAtom = data.atom;
            }

            if (data.atom != null && data.atom != this)
            {
                // Every move is also sent to the hit atom with local coordinates, whether or not
                // it changed.
                data.atom.OnMouseMove(data.e);
            }
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            AtomMouseArgs data = GetAtomMouseArgs(e, HitTestContext.MouseUp);
            if (OnMouseEvent(MouseActionType.Up, data, e)) return;

            if (data.atom != null && data.atom != this)
            {
                data.atom.OnMouseUp(data.e);
            }

            // The on-screen keyboard is updated after every mouse up, even over empty space, where
            // it is hidden.
            OnUpdateAtomSelection(data.atom);
        }

        private void OnUpdateAtomSelection(Atom atom)
        {
            // A focused atom that takes on-screen keyboard input shows the keyboard for its
            // intent; with intent None the keyboard is left as it is. Any other atom hides it.
            if (atom == _focus && _focus is IOnScreenKeyboardInput onScreenKeyboardInput)
            {
                if (atom == _focus && onScreenKeyboardInput.KeyboardIntent != KeyboardIntent.None)
                {
                    OnScreenKeyboardFactory.Instance.ShowKeyboard(onScreenKeyboardInput.KeyboardIntent);
                    return;
                }
                return;
            }
                
            OnScreenKeyboardFactory.Instance.HideKeyboard();
        }

        public override void OnMouseDoubleClick(MouseEventArgs e)
        {
            AtomMouseArgs data = GetAtomMouseArgs(e, HitTestContext.MouseDoubleClick);
            if (OnMouseEvent(MouseActionType.DoubleClick, data, e)) return;

            if (data.atom != null && data.atom != this)
            {
                data.atom.OnMouseDoubleClick(data.e);
            }
        }
        public override void OnMouseWheel(MouseEventArgs e)
        {
            AtomMouseArgs data = GetAtomMouseArgs(e, HitTestContext.Unspecified);
            if (OnMouseEvent(MouseActionType.Wheel, data, e)) return;

            if (data.atom != null && data.atom != this)
            {
                data.atom.OnMouseWheel(data.e);
            }
        }
        private bool GetSelectionData(OnSelectType type, Atom selected, int id, MouseEventArgs e, out AtomMouseArgs atomArgs)
        {
            // Without an explicit atom, a hit test at the event point picks the target, and
            // hitting nothing or only this window fails. An explicit atom gets the point mapped
            // into its local space.
            if (selected == null)
            {
                atomArgs = GetAtomMouseArgs(e, type == OnSelectType.Up ? HitTestContext.MouseUp : HitTestContext.MouseDown);
                if (atomArgs.atom == null || atomArgs.atom == this) return false;
            }
            else
            {
                Point p = e.Location;
                selected.ScreenToLocal(ref p);
                atomArgs = new AtomMouseArgs();
                atomArgs.atom = selected;
                atomArgs.e = new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
            }
            return true;
        }
        public override void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
        {
            AtomMouseArgs data;
            if (!GetSelectionData(type, selected, id, e, out data)) 
            {
                // A failed lookup stops Up and Down, but Cancel still goes to the MouseAction
                // hook, with no atom, before the null check below.
                if(type != OnSelectType.Cancel)
                    return;
            }
            MouseActionType atomMouseType =
                type == OnSelectType.Up ? MouseActionType.Up :
                type == OnSelectType.Down ? MouseActionType.Down : MouseActionType.Cancel;
            if (OnMouseEvent(atomMouseType, data, e)) return;

            if (selected == null) return;
            // Only a Down selection moves focus, and only onto a focusable atom.
            if (type == OnSelectType.Down &&
                (selected.Capabilities & Capability.Focusable) != 0 && !selected.Focus)
                Focus = selected;

            // When the selected atom did not end up focused, the on-screen keyboard is updated for
            // it.
            if (Focus != selected)
            {
                OnUpdateAtomSelection(selected);
            }

            selected.OnSelect(type, selected, id, data.e);
        }
        public override void OnKeyDown(KeyEventArgs e)
        {
            if (KeyDelegate != null && KeyDelegate.Invoke(e)) return;

            if (_focus == null) return;
            _focus.OnKeyDown(e);
        }
        public override void OnKeyUp(KeyEventArgs e)
        {
            if (KeyDelegate != null && KeyDelegate.Invoke(e)) return;

            if (_focus == null) return;
            _focus.OnKeyUp(e);
        }
        public override void OnKeyPress(KeyPressEventArgs e)
        {
            if (KeypressDelegate != null && KeypressDelegate.Invoke(e)) return;

            // Key presses, unlike key down and up, are also dropped when the focused atom is
            // disabled.
            if (_focus == null || !_focus.Enabled) return;
            _focus.OnKeyPress(e);
        }

        public override void OnDragEnter(DragEventArgs e)
        {
            // Entering only updates the tracked drop target, which raises the atom-level enter and
            // leave.
            GetDragAndDropArgs(e);
        }

        public override void OnDragOver(DragEventArgs e)
        {
            DragAndDropArgs data = GetDragAndDropArgs(e);
            if (data.atom != null && data.atom != this)
                data.atom.OnDragOver(data.e);
        }

        public override void OnDragDrop(DragEventArgs e)
        {
            DragAndDropArgs data = GetDragAndDropArgs(e);
            if (data.atom != null && data.atom != this)
                data.atom.OnDragDrop(data.e);
            // After a drop the tracked target is forgotten, so the next drag starts with a fresh
            // enter.
            _prevDragAndDropAtom = null;
        }

        public override void OnDragLeave(EventArgs e)
        {
            if (_prevDragAndDropAtom != null)
                _prevDragAndDropAtom.OnDragLeave(e);
            _prevDragAndDropAtom = null;
        }

        public bool IsRectOccluded(Rectangle screenRect, int testZ)
        {
            // testZ is the caller's child index, and only the children above it are tested.
            // Example: testZ 2 checks index 3 and up, and the first opaque child whose screen
            // rectangle fully contains screenRect means occluded.
            testZ++;
            if (Children != null && Children.Count > testZ)
            {
                for (int i = testZ; i < Children.Count; i++)
                {
                    Atom child = Children[i];
                    Rectangle childRect = child.ScreenRect;

                    if (!child.IsTransparent && childRect.Contains(screenRect))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        public override void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode)
        {
            if (_appMngr != null)
            {
                // Mode changes stop all sounds, and leaving Use mode also stops all running
                // scripts.
                _appMngr.SoundManager.HaltAllSounds();
            }

            if (oldMode == ApplicationMode.Use)
            {
                ProjectContext.StopAll();
            }

            if (oldMode == ApplicationMode.Use &&
                newMode == ApplicationMode.Design &&
                MsgWnd != null && MsgWnd.GetsOrSetsState())
            {
                // Message-window text is kept on the way from Use to Design mode and put back into
                // the message window when Use mode returns.
                _msgWndState = MsgWnd.GetState();
            }

            ResetPrediction();
            // Prediction and the timers run only in Use mode.
            EnableAnimation(newMode == ApplicationMode.Use);

            if (newMode == ApplicationMode.Use)
            {
                if (MsgWnd != null && MsgWnd.GetsOrSetsState() && _msgWndState != null)
                    MsgWnd.SetState(_msgWndState);
                // Entering Use mode resets variables (saved ones kept) and clears page history, so
                // each run starts fresh; leaving for Design saves persistent variables.
                _projContext.ResetAllVariables(false);
                _projContext.ClearPagehistory();
            }
            else if (oldMode == ApplicationMode.Use && newMode == ApplicationMode.Design)
            {
                // Save Persistent Vars
                _projContext.SaveAllPersistentVariables();
            }

            base.OnModeChanged(oldMode, newMode);
        }

        //---------- Event Overrides ----------

        protected override void OnAddChild(Atom newChild)
        {
            // Each child added or removed is activated or deactivated, and focus is found again,
            // so any page or popup change also moves text focus.
            if (newChild != null)
            {
                newChild.OnActivate(true);
                DiscoverTextFocus();
            }
        }

        protected override bool OnBeforeRemoveChild(Atom childToRemove)
        {
            if (childToRemove != null)
            {
                childToRemove.OnActivate(false);
                DiscoverTextFocus();
            }

            return true;
        }

        protected override bool isOccluded(List<Atom> occludeList)
        {
            // The root window never counts itself as occluded.
            return false;
        }

        //---------- ScreenModel Overrides ----------

        public override Atom AddToScreenModel(Atom target, List<IScreenModelItem> modelList, List<Atom> occludeList,
                                     Capability eCapabilities, ScreenModelFlags flags, Atom dragAtom)
        {
            // With a modal active, only the top modal atom builds the screen model, so atoms
            // beneath it cannot be targeted.
            if (_modalStack.Count > 0)
            {
                Atom newTarget = _modalStack.Peek().Atom.AddToScreenModel(
                    target, modelList, occludeList, eCapabilities, flags, dragAtom);
                return newTarget;
            }

            if (_pageList != null)
            {
                // Otherwise each open popup is added to the occlusion list, top slot first, before
                // the base builds the model, so atoms hidden under popups can be left out.
                for (int i = _pageList.Count - 1; i >= 0; i--)
                {
                    if (_pageList[i].Page != null && _pageList[i].Page.OpenAsPopup)
                        occludeList.Add(_pageList[i].Page);
                }
            }

            return base.AddToScreenModel(target, modelList, occludeList, eCapabilities, flags, dragAtom);
        }

        // Allows popups to cover up an on page keyboard that appears 
        // before the popup page.
        private void AddPopupChild(Page page)
        {
            // System popups, the page that is the current system keyboard, and the first child of
            // an empty window are appended with no duplicate check; any other page is added only
            // when it is not already a child.
            if (page is SystemPopup || (KeyboardManager != null &&
                KeyboardManager.IsCurrentSystemKeyboard(page) 
                || _children.Count == 0))
            {
                // Add popup window to end of children.
                AddChild(page);
                return;
            }

            if (_children.Contains(page))
            {
                return;
            }

            AddChild(page);
        }
        //---------- Misc Private Helpers ------------

        private void SetPredictionState()
        {
            // Without loaded settings the predictor's state is left as it is.
            if (LWDataManager.Settings == null) return;

            if (_mainWindowHost.Mode == ApplicationMode.Use)
            {
                if (ThePredictor != null)
                    ThePredictor.DoPrediction = true;
            }
            else
            {
                if (ThePredictor != null)
                    ThePredictor.DoPrediction = false;
            }
        }

        private Page FindOpenPopup()
        {
            // Returns the popup nearest slot 0, not the topmost one.
            foreach (PageListItem item in _pageList)
            {
                if (item.Page != null && item.Page.OpenAsPopup)
                    return item.Page;
            }
            return null;
        }

        private void SetMsgWndPreferences(MessageWindow mw)
        {
            if (mw == null || LWDataManager.Settings == null) return;

            // Missing settings fall back to defaults: autocapitalize, autospace and speak-on-entry
            // on, clear-after-speech off.
            mw.Autocapitalize = LWDataManager.Settings.GetBoolean("MsgWndAutocapitalize", true);
            mw.Autospace = LWDataManager.Settings.GetBoolean("MsgWndAutospace", true);
            mw.ClearAfterSpeech = LWDataManager.Settings.GetBoolean("MsgWndClearAfterSpeech", false);
            mw.SpeakOnEntry = LWDataManager.Settings.GetBoolean("MsgWndSpeakOnEntry", true);
            mw.SpellMode = MessageWindow.SpellModeFromSettings();
        }

        private Page[] GetPageList(bool bOnlyDirty)
        {
            // Two passes, first counting and then filling, size the array exactly. Null slots,
            // such as an empty slot 0, are skipped, and bOnlyDirty limits the result to dirty
            // pages.
            int number = 0;
            if (_pageList != null)
            {
                foreach (PageListItem item in _pageList)
                {
                    if (item.Page != null)
                    {
                        if (!bOnlyDirty || (bOnlyDirty && item.Page.IsDirty))
                        {
                            number++;
                        }
                    }
                }
            }

            Page[] pages = new Page[number];
            if (number == 0) return pages;

            number = 0;
            foreach (PageListItem item in _pageList)
            {
                if (item.Page != null)
                {
                    if (!bOnlyDirty || (bOnlyDirty && item.Page.IsDirty))
                    {
                        pages[number++] = item.Page;
                    }
                }
            }

            return pages;
        }

        private void _computeTimer_Tick(object sender, EventArgs e)
        {
            // Every 2 s while enabled, embedded code is computed again so time-dependent values
            // refresh.
            RecomputeEmbeddedCode();
        }

        private void _animationTimer_Tick(object sender, EventArgs e)
        {
            if (OnAnimationTick != null && AppMngr.SettingsCache.DoSymbolAnimation)
                OnAnimationTick(this, EventArgs.Empty);
        }
        private void HandleChatModeChanged(object sender, EventArgs e)
        {
            if (OnChatModeChanged != null)
                OnChatModeChanged(this, EventArgs.Empty);
        }

        private void GrabMessageWindowState()
        {
            // Prefers the focused message window, then the current page's; when neither exists,
            // the previously saved state is kept.
            MessageWindow msgWnd = MsgWnd ?? CurrentPage?.FindMessageWindow();
            if (msgWnd != null)
                _msgWndState = msgWnd.GetState();
        }
        private bool InPageList(Atom atom)
        {
            foreach (PageListItem item in _pageList)
            {
                if (item.Page == atom)
                    return true;
            }
            return false;
        }
        private void OnPrePageChange(Page curPage)
        {
            if (PrePageChanged != null)
                PrePageChanged(curPage);
        }

        private void OnPostPageChange(Page newPage)
        {
            if (PostPageChanged != null)
                PostPageChanged(newPage);
        }

        private void OnPopupChanged(Page popup, bool opened)
        {
            if (PopupChanged != null)
                PopupChanged(popup, opened);
        }

        private IVideoPlayerDialog FindVideoPlayerDialog()
        {
            // The first open page that is itself a video player dialog is returned.
            foreach (Page page in GetOpenPages())
            {
                if (page is IVideoPlayerDialog)
                {
                    return (IVideoPlayerDialog)page;
                }
            }

            return null;
        }

        private PointF CalcFitScale(Size nativeSrcSize, Size destSize, out Point offset)
        {
            // The source is fitted into the destination keeping its aspect, and the scale is read
            // from the longer side of the fitted rectangle. Example: 800x600 fitted as 1200x900
            // gives 1200/800 = 1.5 for both axes; a zero-sized fit gives 1.
            Rectangle location = PelteMex.Core.Common.AspectRect(nativeSrcSize.Width, nativeSrcSize.Height, destSize.Width, destSize.Height,
                                                 HorizontalJust.Center, VerticalJust.Center, true);
            offset = location.Location;
            float scale = 1.0f;

            if (location.Width >= location.Height && location.Width != 0)
                scale = (float)location.Width / nativeSrcSize.Width;
            else if (location.Height > location.Width & location.Height != 0)
                scale = (float)location.Height / nativeSrcSize.Height;
            else
                scale = 1.0f;

            return new PointF(scale, scale);
        }

        public void DoFitPage()
        {
            // Notifications are held off so the fit and popup moves do not each notify the host,
            // and ResumeNotification sends a single size change at the end.
            SuspendNotification();
            if (_fitPage)
                FitCurrentPage();
            else
                CenterPage();
            ScalePopups();
            ResumeNotification();
        }

        private void ScalePopups()
        {
            for (int i = 0; i < _pageList.Count; i++)
            {
                PageListItem item = _pageList[i];
                ScalePopup(item);
            }
        }

        private void ScalePopup(PageListItem popup)
        {
            Page page = popup.Page;
            // Only popups are repositioned, from the placement stored in their list item, and only
            // while a current page exists.
            if (CurrentPage == null || page == null || !page.OpenAsPopup)
                return;
            page.PositionPageInMainWindow(popup.Offset, popup.HJust, popup.VJust);
            // A popup that sticks out of the current page's screen rectangle is shrunk to fit it.
            if (!CurrentPage.ScreenRect.Contains(page.ScreenRect))
            {
                FitPage(page, 1.0f, popup.HJust, popup.VJust);
            }
        }

        private void CenterPage()
        {
            // Centering is skipped before the window has a size.
            if (Size.IsEmpty) return;
            Page curPage = CurrentPage;
            if (curPage == null) return;
            Point offset = CalcCenterOffset(BoundingBox, curPage.Scale, curPage.Size);
            if (offset != curPage.Offset)
                curPage.Offset = offset;
            Invalidate();
        }

        private static Point CalcCenterOffset(Rectangle boundingBox, PointF scale, Size size)
        {
            // Example: an 800x600 page at scale 0.5 becomes 400x300 and is centered in the
            // bounding box; the resulting location becomes the page offset.
            Rectangle rect = new Rectangle(0, 0, (int)(size.Width * scale.X), (int)(size.Height * scale.Y));
            PelteMex.Core.Common.JustifyRect(new Point(0, 0), HorizontalJust.Center, VerticalJust.Center, boundingBox, ref rect);
            return rect.Location;
        }

        /// <summary>
        /// Pairs the target atom with mouse args already in that atom's local coordinates.
        /// </summary>
        private struct AtomMouseArgs
        {
            public MouseEventArgs e;
            public Atom atom;

            public Point MapScreenPoint(Point p)
            {
                if (atom == null) return new Point(0, 0);
                atom.ScreenToLocal(ref p);
                return p;
            }
        }

        private AtomMouseArgs GetAtomMouseArgs(MouseEventArgs e, HitTestContext hitTestContext)
        {
            AtomMouseArgs data = new AtomMouseArgs();
            Point p = new Point();
            // Mouse capture comes first: a captured atom gets every event, with the point mapped
            // to its local space.
            data.atom = MouseCapture;
            // With no args only the capture target is filled in, and e stays null.
            if (e == null) return data;

            if (data.atom != null)
            {
                p = data.MapScreenPoint(e.Location);
            }
            else if (_modalStack.Count > 0)
            {
                data.atom = _modalStack.Peek().Atom;
                Point modalPoint = e.Location;
                if (data.atom.Parent != null)
                    data.atom.Parent.ScreenToClient(ref modalPoint);
                else
                    data.atom.ScreenToLocal(ref modalPoint);
                Atom newAtom;
                // When nothing inside the modal is hit, the modal atom itself receives the event,
                // with the point mapped into its own space.
                if ((newAtom = data.atom.SelectionHitTest(modalPoint, ref p, hitTestContext)) == null)
                {
                    if (data.atom.Parent != null)
                        Atom.MapPoint(data.atom.Parent, false, data.atom, false, ref modalPoint);
                    p = modalPoint;
                }
                else
                {
                    data.atom = newAtom;
                }
            }
            else
            {
                // With no capture and no modal, the whole tree is hit tested.
                data.atom = SelectionHitTest(e.Location, ref p, hitTestContext);
            }

            if (data.atom != null)
            {
                // A found atom gets new args with local coordinates; otherwise the original screen
                // args are passed on.
                data.e = new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
            }
            else
            {
                data.e = e;
            }

            return data;
        }

        private struct DragAndDropArgs
        {
            public DragEventArgs e;
            public Atom atom;

            public Point MapScreenPoint(Point p)
            {
                if (atom == null) return new Point(0, 0);
                atom.ScreenToLocal(ref p);
                return p;
            }
        }

        private DragAndDropArgs GetDragAndDropArgs(DragEventArgs e)
        {
            DragAndDropArgs data = new DragAndDropArgs();
            Point p = new Point();

            // Drag targets must be editable or modifiable. A modal limits the search to its
            // subtree, and a miss inside it makes the modal itself the target.
            if (_modalStack.Count > 0)
            {
                data.atom = _modalStack.Peek().Atom;

                Point modalPoint = new Point(e.X, e.Y);
                if (data.atom.Parent != null)
                    data.atom.Parent.ScreenToClient(ref modalPoint);
                else
                    data.atom.ScreenToLocal(ref modalPoint);
                Atom newAtom;

                if ((newAtom = data.atom.HitTest(modalPoint, ref p, 
                    Capability.Editable | Capability.Modifiable, HitTestContext.Unspecified)) == null)
                {
                    p = modalPoint;
                }
                else
                {
                    data.atom = newAtom;
                }
            }
            else
            {
                data.atom = HitTest(new Point(e.X, e.Y), ref p,
                    Capability.Editable | Capability.Modifiable, HitTestContext.Unspecified);
            }

            // When the target changes, leave and enter are sent with the original screen-space
            // args before the per-atom args are built.
            if (_prevDragAndDropAtom != data.atom)
            {
                if (_prevDragAndDropAtom != null)
                    _prevDragAndDropAtom.OnDragLeave(e);
                if (data.atom != null)
                    data.atom.OnDragEnter(e);
                _prevDragAndDropAtom = data.atom;
            }

            if (data.atom != null)
            {
                // Mapped args exist only when an atom was found; otherwise data.e stays null and
                // callers skip the atom.
                data.e = new DragEventArgs(e.Data, e.KeyState, p.X, p.Y, e.AllowedEffect, e.Effect);
            }
            return data;
        }

        private void TryFireExecuteSelectionEvent(List<EventQueueItem> eventQueue)
        {
            if (OnExecuteSelectionEvent == null) return;

            // Fires for the first queued Selected event that runs exclusively and has a non-empty
            // script, then stops.
            foreach (var eventQueueItem in eventQueue)
            {
                if (eventQueueItem.Event?.Type == ScriptEventType.Selected &&
                    eventQueueItem.Event.GetExecInterruptType() == AseInterruptType.Exclusive &&
                    !string.IsNullOrEmpty(eventQueueItem.Event.Script))
                {
                    OnExecuteSelectionEvent(eventQueueItem, EventArgs.Empty);
                    break;
                }
            }
        }

        // ------------ Copy and clone -----------

        public override object Clone()
        {
            // Cloning the root window is not supported and always throws.
            throw new InvalidOperationException("Why is somebody trying to Clone the MainWindow?");
        }

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            // Copying from anything that is not a MainWindow is ignored.
            if (!(sourceAtom is MainWindow)) return;
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
        }

        protected override void Dispose(bool disposing)
        {
            // Timers are disposed first so no tick runs during teardown, modals close before the
            // pages behind them are disposed, and the predictor, keyboard manager and DC follow.
            // The base call must stay last.
            if (_animationTimer != null)
            {
                _animationTimer.Dispose();
                _animationTimer = null;
            }
            if (_computeTimer != null)
            {
                _computeTimer.Dispose();
                _computeTimer = null;
            }
            CloseAllModals();
            if (_pageList != null)
            {
                foreach (var item in _pageList)
                {
                    if (item.Page != null)
                    {
                        item.Page.Dispose();
                    }
                }

                _pageList.Clear();
                // The page list is set to null, so members that check _pageList for null treat the
                // window as having no pages.
                _pageList = null;
            }

            if (_predictor != null)
            {
                _predictor.Dispose();
                _predictor = null;
            }

            if (_sysKeyboardMngr != null)
            {
                _sysKeyboardMngr.Dispose();
                _sysKeyboardMngr = null;
            }

            if (_dc != null)
            {
                _dc.Dispose();
                _dc = null;
            }

            base.Dispose(disposing);	// Must be last
        }

        public class ModalStackItem
        {
            /// <summary>
            /// Focus records the atom that was focused when the modal was pushed, and OverlayColor
            /// is the color drawn behind the modal.
            /// </summary>
            public Atom Atom;
            public Atom Focus;
            public Color OverlayColor;

            public ModalStackItem(Atom atom, Atom focus, Color overlayColor)
            {
                Atom = atom;
                Focus = focus;
                OverlayColor = overlayColor;
            }
        }
    }
}
