using System;
using System.Collections.Generic;
using System.Drawing;
using ProjectSys;
using PelteMex.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Interfaces;
using PelteMex.Rubicon.Drawing;
using ATOM = PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Rubicon;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.AppManager {
  /// <summary>
  /// Page host that switches between Design and Use mode handlers, owns the current input method
  /// and forwards undo-stack events.
  /// </summary>
  public class MainWindowHost : MainWindowHostBase {
    private readonly OpenPageManager _openPageManager;

    private ATOM.InputMethod _inputMethod;

    private Page CurrentPage {
      get { return MainWindow.CurrentPage; }
    }

    /// <summary>
    /// The undo stack belongs to the current page, so it is null when no page is shown.
    /// </summary>
    public UndoRedoStack UndoStack {
      get {
        // If there is no CurrentPage we can't know what the UndoStack is; a page that was
        // removed while shown has none either
        return CurrentPage == null || _openPageManager.FindOpenPage(CurrentPage.PageId) == null ? null : _openPageManager.GetPageUndoStack(CurrentPage.PageId);
      }
    }

    public Dictionary<ApplicationMode, AppModeHandler> AppModeHandlers { get; private set; }

    /// <summary>
    /// The indexer throws KeyNotFoundException if no handler exists for Mode, for example Design
    /// when no designManager was given. The null-coalescing adds nothing.
    /// </summary>
    public AppModeHandler CurrentModeHandler {
      get {
        AppModeHandler handler = AppModeHandlers[Mode];
        return handler ?? null;
      }
    }

    public MainWindowHost(MpsManager projectManager, IAppMngr appMngr, DesignManager designManager, OpenPageManager openPageManager, ITranslationService translationService, IPopupMenuService popupMenuService) 
        : base(appMngr) {
      ProjectManager = projectManager;
      _openPageManager = openPageManager;
      AppModeHandlers = new Dictionary<ApplicationMode, AppModeHandler>();
      if (designManager != null)
        AppModeHandlers.Add(ApplicationMode.Design, new DesignMode(this, _appMngr.AppUI, designManager, _appMngr.SettingsCache, _openPageManager, translationService, popupMenuService));
      
      AppModeHandlers.Add(ApplicationMode.Use, new UseMode(this));

      _openPageManager.UndoRedoStackCreated += HandleUndoStackCreated;
    }

    public void CreateMainWindow(MpsContext projectContext, ITextMeasurementService textMeasurementSerivce, IAtomCommander atomCommanderService, ApplicationMode mode) {
      // Create AtomDC & MainWindow & set the input target
      MainDC = new AtomDC(textMeasurementSerivce);
      MainWindow = new ATOM.MainWindow(_appMngr, projectContext, this, MainDC);
      AtomCommandService = atomCommanderService;
      MainWindow.PrePageChanged += mainWindow_PrePageChanged;
      MainWindow.PostPageChanged += mainWindow_PostPageChanged;
      MainWindow.PopupChanged += _mainWindow_PopupChanged;
      // Mode is set before OnModeChanged. _prevAppMode is still FAILSAFE, so the first change
      // skips OnStop.
      Mode = mode;

      foreach (var kvp in AppModeHandlers)
      {
        kvp.Value.AtomCommander = atomCommanderService;
        kvp.Value.SetTarget(MainWindow, MainWindow);
      }

      OnModeChanged(_prevAppMode, mode);
    }

    public override InputMethod CurrentInputMethod
    {
      get { return _inputMethod; }
    }

    public override InputMethodType InputType
    {
      get
      {
        return _inputMethod != null ? _inputMethod.Type : InputMethodType.DirectSelection;
      }
      set
      {
        InputMethod prevIM = _inputMethod;

        // The old method is reset before its replacement is built, and disposed only after the
        // input handler points at the new target.
        _inputMethod?.Reset();

        // A null result means direct selection, and input then goes straight to the mode handler.
        _inputMethod = ATOM.InputMethod.Factory(value, null, MainWindow);
        InputMethodChanged?.Invoke(_inputMethod);

        if (_inputMethod != null) {
          _inputMethod.SetTarget(CurrentModeHandler, MainWindow);
          _inputHandler.SetTarget(_inputMethod, MainWindow);
          _inputMethod.Reset();
        }
        else {
          _inputHandler.SetTarget(CurrentModeHandler, MainWindow);
        }

        InputMethodType oldIMType = InputMethodType.DirectSelection;
        if (prevIM != null) {
          oldIMType = prevIM.Type;
          prevIM.Dispose();
          prevIM = null;
        }
        // MainWindow is notified only when the type really changes. A previous null method counts
        // as DirectSelection.
        if (oldIMType != value) {
          MainWindow.OnInputMethodChanged(oldIMType, value);
        }
      }
    }

    /// <summary>
    /// Called by the <see cref="SysButton" /> dialog to set the application's mode to either Design or Use
    /// </summary>
    /// <param name="newMode"><see cref="ApplicationMode" /> to set the application to</param>
    /// <remarks>This only applies to modes: design, use</remarks>
    public void ChangeApplicationMode(ApplicationMode newMode) {
      // Nothing happens when the mode is already set or the target is FAILSAFE. Leaving FAILSAFE
      // skips the handler's veto, but any other current handler can refuse the switch.
      if (newMode == Mode || newMode == ApplicationMode.FAILSAFE || Mode != ApplicationMode.FAILSAFE && !CurrentModeHandler.OnModeSwitch(newMode)) {
        return;
      }
      // Pages are closed and scroll reset before Mode changes, so the old mode tears down its own
      // state.
      MainWindow.Scroll = Point.Empty;
      MainWindow.PageCloseAll();
      // Also clear any cached unsaved "open" pages in design or use
      _openPageManager.Clear(true);
      _prevAppMode = Mode;
      Mode = newMode;
      // Call OnModeChange Handler
      OnModeChanged(_prevAppMode, Mode);
    }

    private ApplicationMode _prevAppMode = ApplicationMode.FAILSAFE;

    public event EventHandler ChildTransformChanged;

    // Called by DesignAtomCommander, etc., to mark a point in the Page's undo stack
    public void SetUndoPoint(string name) {
      if (MainWindow.TopPage == null) {
        return;
      }
      // Create Undo Frame
      UndoFrame frame = new UndoFrame(name);
      // Only TopPage is captured in the frame. With no page, no undo point is recorded.
      frame.Add(MainWindow.TopPage);

      // Add to undo stack
      UndoStack?.Add(frame);
    }

    /// <summary>
    /// Throws if the Use handler is absent or is not a UseMode.
    /// </summary>
    public override void CancelLastDragDrop() {
      ((UseMode)AppModeHandlers[ApplicationMode.Use]).CancelLastDragDrop();
    }

    public override void CompleteOpenEditInPlace(bool canEdit) {
      (CurrentModeHandler as DesignMode)?.CompleteOpenEditInPlace(canEdit);
    }

    public override void ResetInputMethod() {
      _inputMethod?.Reset();
    }

    public override void ResetInputMethod(ScreenModelFlags flags) {
      _inputMethod?.Reset(flags);
    }

    public override void SuspendInputMethod() {
      _inputMethod?.Suspend();
    }

    public override void ResumeInputMethod(bool rebuild) {
      _inputMethod?.Resume(rebuild);
    }

    public override bool IsInputMethodSuspended() {
      return _inputMethod?.IsSuspended ?? false;
    }

    public override void UpdateScreen() {
      Update();
    }

    // Called sometimes by the Window's WndProc when no message is pending
    public override bool OnIdle() {
      // The input method updates even when there is no MainWindow.
      _inputMethod?.Update();

      if (MainWindow == null) {
        return false;
      }

      // First deal with AseScripting
      MpsContext projContext = MainWindow.ProjectContext;
      // While scripts run in Use mode, Update is repeated until it stops reporting Sleeping, and
      // the animation update is skipped.
      if ((Mode == ApplicationMode.Use) && projContext.IsRunning) {
        AseUpdateResult res;
        do {
          res = projContext.Update();
        } while (res == AseUpdateResult.Sleeping);

        return true;
      }

      // Next update the animations (Page switch, scroll & drags, etc)
      if (MainWindow != null) {
        MainWindow.Update(Environment.TickCount);
      }

      return false;
    }

    public override void OnFocus(bool focused) {
      base.OnFocus(focused);
      if (!focused) {
        SuspendInputMethod();
        CurrentModeHandler.OnLostFocus();
      }
      else {
        ResumeInputMethod(true);
      }

    }

    private void mainWindow_PrePageChanged(Page curPage) {
      if (CurrentModeHandler != null) {
        CurrentModeHandler.OnPrePageChanged(curPage, false);
      }
    }

    private void mainWindow_PostPageChanged(Page newPage) {
      // The new page is tracked before deleted pages are cleaned up and before the handler reacts.
      _openPageManager.TrackPage(Mode, newPage);
      _openPageManager.CleanupDeletedPages();
      if (CurrentModeHandler != null) {
        CurrentModeHandler.OnPostPageChanged(newPage, false);
      }
      ResetInputMethod();
    }

    private void _mainWindow_PopupChanged(Page popup, bool opened) {
      if (CurrentModeHandler != null) {
        CurrentModeHandler.OnPopupChanged(popup, opened);
      }
      ResetInputMethod();
    }

    private void HandleUndoStackCreated(UndoRedoStack stack)
    {
      // Every new undo stack is hooked so that navigation and changes reach the mode handler and
      // the UI.
      stack.PreNavigate += UndoStack_PreNavigate;
      stack.PostNavigate += UndoStack_PostNavigate;
      stack.StackChanged += UndoStack_StackChanged;
    }

    private void UndoStack_PreNavigate() {
      // Notify ModeHandler on Undo frame navigation
      CurrentModeHandler.OnPrePageChanged(MainWindow.CurrentPage, true);
    }

    private void UndoStack_PostNavigate() {
      // Notify ModeHandler on Undo frame navigation
      CurrentModeHandler.OnPostPageChanged(MainWindow.CurrentPage, true);
    }

    private void UndoStack_StackChanged() {
      _appMngr.AppUI.OnUndoChanged(this);
    }

    public override void OnChildTransformChanged(ATOM.Atom child, AtomTransformType type) {
      base.OnChildTransformChanged(child, type);
      ChildTransformChanged?.Invoke(this, EventArgs.Empty);
    }

    public override PageLayout GetPageLayout(DesignManager designManager) {
      Page page = CurrentPage;
      if (page == null) {
        return null;
      }
      PageLayout pl = new PageLayout((AtomRect)page.BoundingBox, (AtomRect)page.ScreenRect) {
        GridVisible = designManager.GridVisible,
        GridSpacingX = designManager.GridSize * page?.Scale.X ?? 0f,
        GridSpacingY = designManager.GridSize * page?.Scale.Y ?? 0f,
        RulersVisible = designManager.RulersVisible,
        RulerUnitType = designManager.RulerUnitType
      };
      return pl;
    }

    private void OnModeChanged(ApplicationMode prevMode, ApplicationMode newMode) {
      // Call Mode Handler OnStop - the previous mode must shut down
      if (prevMode != ApplicationMode.FAILSAFE) {
        // FAILSAFE has no handler, so there is nothing to stop when leaving it.
        AppModeHandlers[prevMode].OnStop(newMode);
      }

      // Call the MainWindow to handle pages and other stuff
      if (MainWindow != null) {
        MainWindow.OnModeChanged(prevMode, newMode);
        MainWindow.Invalidate();
      }

      // always set Direct Selection in Design Mode
      // Set the InputMethodType for Use Mode to the Setting
      if (newMode == ApplicationMode.Design) {
        InputType = InputMethodType.DirectSelection;
      }
      else {
        // Use mode takes its input method from settings; setting it also points the input at
        // the Use handler, direct selection included.
        InputType = _appMngr.SettingsCache.InputMethodType;
      }

      // Call ModeHandler OnStart - The new mode can start up
      // This has to be done after the InputType is reset because these handlers might
      // Change the InputType & call OnModeProgress
      CurrentModeHandler.OnStart(prevMode);
      // Reset the current input method again in case one of the mode handlers left the IM in a bad state.
      if (_inputMethod != null) {
        _inputMethod.Reset();
      }

      // Notify the dynaWidget view to handle the UI changes
      _appMngr.AppUI.OnModeChanged(this, prevMode, newMode);
    }

    public void OnDragDrop(bool isPending) {
      _appMngr.AppUI.DragDrop(isPending);
    }
  }
}
