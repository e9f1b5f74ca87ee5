/*
 * Design mode centres on SelectionList: clicks, drops, double clicks and tab edits change it, and
 * OnSelectionChanged refreshes it, rebuilds CoordinateText and tells listeners. Page edits go
 * through the owner, which records named undo points and repaints. DoOp makes the op current only
 * while it runs. An in-place text edit started by a double click stays current until
 * CompleteOpenEditInPlace ends it. A move is split over two calls: OnMouseDown stores the press
 * point in _moveFrom and OnMouseUp uses and clears it. Starting, stopping and page changes all
 * clear the selection, so it never holds atoms from another page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Design mode: a click selects the atom under the pointer (with Control or Shift held it is
    /// added to or taken from the selection) instead of running its script, and edit operations
    /// act on the selection, each leaving an undo point when it changes the page.
    /// </summary>
    public class DesignMode : AppModeHandler
    {
        private readonly IAppManagerUI _appUI;
        private readonly ISettingsCache _settingsCache;
        private readonly OpenPageManager _openPageManager;
        private readonly ITranslationService _translationService;
        private readonly IPopupMenuService _popupMenuService;
        /// <summary>
        /// The tool starts as the selector; a drop can set it back to the selector afterwards,
        /// depending on DesignMngr.RevertToSelectorTool.
        /// </summary>
        private DesignToolType _currentTool = DesignToolType.Selector;
        /// <summary>
        /// This is the press point in window coordinates. It is set only when the press hit an
        /// unlocked atom, and mouse up always resets it to null.
        /// </summary>
        private Point? _moveFrom;

        public DesignMode(MainWindowHost owner, IAppManagerUI appUI, DesignManager designManager, ISettingsCache settingsCache,
            OpenPageManager openPageManager, ITranslationService translationService, IPopupMenuService popupMenuService)
            : base(owner, ApplicationMode.Design)
        {
            _appUI = appUI;
            DesignMngr = designManager;
            _settingsCache = settingsCache;
            _openPageManager = openPageManager;
            _translationService = translationService;
            _popupMenuService = popupMenuService;
        }

        public DesignManager DesignMngr { get; }

        /// <summary>
        /// The first atom added to an empty list gets the FirstSelection frame. Entry 0 is what
        /// SetCoordinateText and SelectedTabControl read.
        /// </summary>
        public DesignSelectionList SelectionList { get; } = new DesignSelectionList();

        public event Action<DesignSelectionList> SelectionListChanged;
        public event EventHandler<(DesignToolType PreviousTool, DesignToolType CurrentTool)> DesginToolChanged;
        public event Action EditActionsSelected;
        public event EventHandler<(string symbolFamily, string symbolId)> EditSymbolSelected;
        public event Action<DesignToolType> AtomAdded;
        public event CurrentZoomChangedEventHandler CurrentZoomChanged;

        /// <summary>
        /// The factor of one zoom-in or zoom-out step.
        /// </summary>
        private const float ZoomStep = 1.25f;

        /// <summary>
        /// The operation in progress, or null.
        /// </summary>
        public Op CurrentUIOp { get; protected set; }

        public DesignToolType CurrentTool
        {
            get => _currentTool;
            set
            {
                // The field is updated before the event is raised, so handlers that read
                // CurrentTool see the new tool. Assigning the current tool again raises nothing.
                DesignToolType previous = _currentTool;
                _currentTool = value;
                if (previous != value)
                {
                    DesginToolChanged?.Invoke(this, (previous, value));
                }
            }
        }

        /// <summary>
        /// The position and size shown for the selection: the given text, or with null the first
        /// selected atom's box.
        /// </summary>
        public string CoordinateText { get; private set; }

        public void SetCoordinateText(string text)
        {
            // Example: with null and a first selection whose box is at (10, 20) and 100 by 40, the
            // text becomes "10, 20  100 x 40". With null and no selection, it becomes the empty
            // string.
            if (text == null && SelectionList.Count > 0)
            {
                Rectangle r = SelectionList[0].Atom.BoundingBox;
                text = $"{r.X}, {r.Y}  {r.Width} x {r.Height}";
            }
            CoordinateText = text ?? string.Empty;
        }

        public void SelectionsUpdate()
        {
            SelectionList.Update(_owner.MainWindow);
        }

        public void MakeSelectionsDirty()
        {
            // Selected atoms with no page are skipped. Several atoms on one page simply mark it
            // dirty again.
            foreach (DesignSelection selection in SelectionList)
            {
                Page page = selection.Atom.PageOf();
                if (page != null)
                {
                    page.IsDirty = true;
                }
            }
        }

        public void SelectionAdd(PelteMex.Atom.Atom atom)
        {
            // A null atom or one already selected returns without raising a change.
            if (atom == null || SelectionList.Contains(atom))
            {
                return;
            }
            SelectionList.Add(SelectionList.Count == 0 ? SelectionFrameStyle.FirstSelection : SelectionFrameStyle.Selection, atom);
            OnSelectionChanged();
        }

        /// <summary>
        /// Selects atom, added to the selection with extend, else in its place; notify tells the
        /// listeners.
        /// </summary>
        public void SelectionAdd(PelteMex.Atom.Atom atom, bool extend, bool notify)
        {
            if (!extend)
            {
                // Invalidate runs before Clear, while the list still holds the old selections.
                SelectionList.Invalidate(_owner.MainWindow);
                SelectionList.Clear();
            }
            // With a null atom and no extend, the call just clears the selection. OnDragDrop uses
            // this to start a fresh selection without telling anyone.
            if (atom != null && !SelectionList.Contains(atom))
            {
                SelectionList.Add(SelectionList.Count == 0 ? SelectionFrameStyle.FirstSelection : SelectionFrameStyle.Selection, atom);
            }
            // Passing false lets a caller add several atoms and raise a single change at the end,
            // as OnDragDrop does.
            if (notify)
            {
                OnSelectionChanged();
            }
        }

        public void SelectionClear()
        {
            // An empty selection returns early, so no change event fires.
            if (SelectionList.Count == 0)
            {
                return;
            }
            SelectionList.Invalidate(_owner.MainWindow);
            SelectionList.Clear();
            OnSelectionChanged();
        }

        /// <summary>
        /// Runs op on the selection; a page it changed gets an undo point named after it.
        /// </summary>
        public OpResult DoOp(Op op)
        {
            // The op is current only while Execute runs. The finally block resets it even if
            // Execute throws.
            CurrentUIOp = op;
            try
            {
                OpResult result = op.Execute();
                // Only Done records an undo point and repaints the whole window. Any other result
                // is returned unchanged and records nothing.
                if (result == OpResult.Done)
                {
                    _owner.SetUndoPoint(op.Name);
                    _owner.Invalidate(_owner.MainWindow.BoundingBox);
                }
                return result;
            }
            finally
            {
                CurrentUIOp = null;
            }
        }

        public bool Undo()
        {
            // With no undo stack, both Undo and Redo report false.
            return _owner.UndoStack?.Undo() ?? false;
        }

        public bool Redo()
        {
            return _owner.UndoStack?.Redo() ?? false;
        }

        /// <summary>
        /// Ends the text edit in progress, keeping the text with canEdit, else dropping it.
        /// </summary>
        public void CompleteOpenEditInPlace(bool canEdit)
        {
            // Only an in-place text edit is completed here. Any other current op, or none, is left
            // alone.
            if (CurrentUIOp is UiEditInPlaceOp op)
            {
                // The op is cleared before Complete, so a second call finds nothing to complete,
                // whatever Complete returns.
                CurrentUIOp = null;
                if (op.Complete(canEdit) == OpResult.Done)
                {
                    _owner.SetUndoPoint(op.Name);
                }
            }
        }

        /// <summary>
        /// Atoms changed through their property values: their pages become dirty and one undo
        /// point holds the change.
        /// </summary>
        public void OnPropertyChange(List<PelteMex.Atom.Atom> atoms, PropertyUndoType undoType)
        {
            // Distinct marks each page once, and atoms with no page are skipped.
            foreach (PelteMex.Atom.Page page in atoms.Select(a => a.PageOf()).Where(p => p != null).Distinct())
            {
                page.IsDirty = true;
            }
            // An empty list records no undo point and does not repaint.
            if (atoms.Count > 0)
            {
                _owner.SetUndoPoint("Property Change");
                SelectionsUpdate();
                _owner.Invalidate(_owner.MainWindow.BoundingBox);
            }
        }

        public bool HasUnsavedChanges()
        {
            return _openPageManager.GetOpenPages().Any(p => p.IsDirty);
        }

        public void SaveOpenPages()
        {
            // An open text edit is kept first, so its typed text is part of what gets saved.
            CompleteOpenEditInPlace(true);
            // The dirty pages are copied to a list first, so saving does not run while the
            // open-page sequence is still being enumerated.
            foreach (PelteMex.Atom.Page page in _openPageManager.GetOpenPages().Where(p => p.IsDirty).ToList())
            {
                page.Save();
            }
        }

        public Size? GetCurrentPageSize()
        {
            return _owner.MainWindow.CurrentPage?.Size;
        }

        public void ResizeCurrentPage(Size newSize)
        {
            PelteMex.Atom.Page page = _owner.MainWindow.CurrentPage;
            // With no page, or a size equal to the current one, nothing changes and no undo point
            // is recorded.
            if (page == null || page.Size == newSize)
            {
                return;
            }
            page.Size = newSize;
            page.IsDirty = true;
            _owner.MainWindow.FitCurrentPage();
            _owner.SetUndoPoint("Resize Page");
        }

        /// <summary>
        /// The scale the design view draws the current page at.
        /// </summary>
        public float CurrentZoom => _owner.MainWindow.CurrentPage?.Scale.X ?? 1f;

        public void Zoom(float zoom)
        {
            // A zoom of zero or less, or no current page, is ignored.
            if (zoom <= 0 || _owner.MainWindow.CurrentPage == null)
            {
                return;
            }
            _owner.MainWindow.ScaleCurrentPage(new PointF(zoom, zoom));
            // Listeners get the zoom read back from the page's X scale, not the requested value.
            CurrentZoomChanged?.Invoke(CurrentZoom);
        }

        public void OnMenuZoomIn()
        {
            // Steps multiply: from 1.0, zooming in once gives 1.25 and twice gives 1.5625, and
            // zooming out from 1.25 returns to 1.0.
            Zoom(CurrentZoom * ZoomStep);
        }

        public void OnMenuZoomOut()
        {
            Zoom(CurrentZoom / ZoomStep);
        }

        /// <summary>
        /// Adds a tab to the selected tab control (or the one holding the selected tab) and shows it.
        /// </summary>
        public void AddTab()
        {
            TabControl control = SelectedTabControl();
            if (control == null)
            {
                return;
            }
            Tab tab = new Tab(_owner.MainWindow);
            control.AddChild(tab);
            tab.GenerateUniqueId();
            control.SetActiveTab(tab);
            control.LayoutChildren();
            // This marks the page holding the selected control or tab, which is the page the new
            // tab joins.
            MakeSelectionsDirty();
            _owner.SetUndoPoint("Add Tab");
        }

        /// <summary>
        /// Removes the shown tab of the selected tab control; its last tab stays.
        /// </summary>
        public void RemoveTab()
        {
            TabControl control = SelectedTabControl();
            Tab tab = control?.GetActiveTab();
            // A control with a single tab, or none shown, is left as it is.
            if (tab == null || control.TabPageCollection.Count < 2)
            {
                return;
            }
            // Pages are marked dirty before the removal, while a selected tab that is being
            // removed is still in its page.
            MakeSelectionsDirty();
            control.RemoveChild(tab);
            // After the removal, the control's first tab becomes the shown one.
            control.SetActiveTab(control.TabPageCollection[0]);
            control.LayoutChildren();
            _owner.SetUndoPoint("Remove Tab");
        }

        private TabControl SelectedTabControl()
        {
            PelteMex.Atom.Atom atom = SelectionList.Count > 0 ? SelectionList[0].Atom : null;
            // Only the first selection counts. A selected tab control gives itself, a selected tab
            // inside a tab control gives that control, and anything else or an empty selection
            // gives null.
            return atom as TabControl ?? (atom as Tab)?.Parent as TabControl;
        }

        public bool AlignAtom(AlignmentType type)
        {
            return DoOp(new AlignmentOp(this, type)) == OpResult.Done;
        }

        public override void OnStart(ApplicationMode prevMode)
        {
            // Clearing the selection on start, on stop and after every page change keeps it from
            // pointing at atoms of another page.
            SelectionClear();
        }

        public override void OnStop(ApplicationMode newMode)
        {
            SelectionClear();
        }

        public override void OnPostPageChanged(Page newPage, bool isUndoRedo)
        {
            SelectionClear();
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            PelteMex.Atom.Atom hit = _owner.MainWindow?.TopPage?.HitTest(e.Location, Capability.Selectable, HitTestContext.MouseDown);
            // The modifiers come from the global key state at handling time, not from the event's
            // arguments.
            Keys modifiers = global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys;
            bool extend = (modifiers & (Keys.Control | Keys.Shift)) != Keys.None;
            // The page itself is never selected, so a plain click on empty page area just clears
            // the selection.
            if (hit is Page)
            {
                hit = null;
            }

            // An extending click on an atom that is already selected deselects it and returns
            // without starting a move.
            if (extend && hit != null && SelectionList.Contains(hit))
            {
                SelectionList.Find(hit).Invalidate(_owner.MainWindow);
                SelectionList.Remove(hit);
                OnSelectionChanged();
                return;
            }
            if (!extend)
            {
                SelectionClear();
            }
            // Without extend, SelectionClear above has already raised a change if anything was
            // selected, and this add raises another. A null hit adds nothing.
            SelectionAdd(hit);
            _moveFrom = hit != null && !hit.Locked ? e.Location : null;
        }

        /// <summary>
        /// A press on a selected atom and a release elsewhere move the selection by the distance in
        /// page units, onto the grid where it snaps.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            Page page = _owner.MainWindow?.TopPage;
            // A release at the press point is a plain click: nothing moves and no undo point is
            // recorded.
            if (_moveFrom == null || page == null || e.Location == _moveFrom.Value)
            {
                _moveFrom = null;
                return;
            }
            // Screen pixels are divided by the page scale and truncated toward zero. Example: a
            // 50-pixel drag at scale 1.25 moves atoms 40 units, and a 3-pixel drag at scale 2
            // moves them 1 unit.
            Size delta = new Size((int)((e.X - _moveFrom.Value.X) / page.Scale.X), (int)((e.Y - _moveFrom.Value.Y) / page.Scale.Y));
            _moveFrom = null;
            // Every selected atom moves, not only the one pressed, and each is snapped on its own
            // after its offset.
            foreach (DesignSelection selection in SelectionList)
            {
                Rectangle r = selection.Atom.BoundingBox;
                r.Offset(delta.Width, delta.Height);
                if (DesignMngr.GridSnap)
                {
                    DesignSnap.SnapToGrid(ref r, DesignMngr.GridSize);
                }
                selection.Atom.BoundingBox = r;
            }
            MakeSelectionsDirty();
            _owner.SetUndoPoint("Move");
            OnSelectionChanged();
            _owner.Invalidate(_owner.MainWindow.BoundingBox);
        }

        /// <summary>
        /// A design tool dropped on the page: the atoms its provider makes are put where it was
        /// dropped (on the grid where it snaps) and selected.
        /// </summary>
        public override void OnDragDrop(DragEventArgs e)
        {
            IDesignToolProvider provider = e.Data?.GetData<IDesignToolProvider>();
            Page page = _owner.MainWindow?.TopPage;
            if (provider == null || page == null)
            {
                return;
            }
            Point at = new Point(e.X, e.Y);
            // The drop point arrives in screen coordinates and is converted to the page's client
            // coordinates before atoms are placed.
            page.ScreenToClient(ref at);
            ToolItem[] items = provider.GetToolAtoms(_owner.MainWindow);
            if (items.Length == 0)
            {
                // A provider that makes no atoms has its operation cancelled, and the selection
                // and page stay as they were.
                provider.CancelOp();
                return;
            }
            SelectionAdd(null, false, false);
            foreach (ToolItem item in items)
            {
                Rectangle r = item.TargetAtom.BoundingBox;
                // AtomOffset is where the atom was grabbed. Example: a drop at (200, 150) with
                // offset (20, 10) puts the atom's top-left corner at (180, 140).
                r.Location = new Point(at.X - item.AtomOffset.X, at.Y - item.AtomOffset.Y);
                if (DesignMngr.GridSnap)
                {
                    DesignSnap.SnapToGrid(ref r, DesignMngr.GridSize);
                }
                item.TargetAtom.BoundingBox = r;
                page.AddChild(item.TargetAtom);
                item.TargetAtom.GenerateUniqueId();
                // Each new atom joins the selection silently, and one change event follows after
                // the loop.
                SelectionAdd(item.TargetAtom, true, false);
            }
            provider.CommitOp();
            page.IsDirty = true;
            // The undo point's name uses the tool's enum name, such as "Add " followed by that
            // name.
            _owner.SetUndoPoint("Add " + CurrentTool);
            OnSelectionChanged();
            AtomAdded?.Invoke(CurrentTool);
            // AtomAdded has already been raised with the tool that made the atoms before the tool
            // may switch back to the selector.
            if (DesignMngr.RevertToSelectorTool)
            {
                CurrentTool = DesignToolType.Selector;
            }
        }

        /// <summary>
        /// A double click edits the atom: the symbol of a button that shows one, the text of an
        /// atom edited in place, else its actions.
        /// </summary>
        public override void OnMouseDoubleClick(MouseEventArgs e)
        {
            PelteMex.Atom.Atom hit = _owner.MainWindow?.TopPage?.HitTest(e.Location, Capability.Selectable, HitTestContext.MouseDown);
            if (hit == null || hit is Page)
            {
                return;
            }
            // The double-clicked atom replaces the whole selection before any editing starts.
            SelectionAdd(hit, false, true);
            if (hit is Button button && button.SymbolRef != null && button.SymbolRef.HasValidId)
            {
                // The symbol family is passed as null; only the button's symbol identifier is
                // sent.
                EditSymbolSelected?.Invoke(this, (null, button.SymbolRef.Identifier));
            }
            else if ((hit.Capabilities & Capability.EditInPlace) != 0)
            {
                // This op is set directly rather than through DoOp, so it stays current after
                // Execute until CompleteOpenEditInPlace ends it. It is kept only when Execute
                // returns Done.
                CurrentUIOp = new UiEditInPlaceOp(this, hit, e.Location);
                if (CurrentUIOp.Execute() != OpResult.Done)
                {
                    CurrentUIOp = null;
                }
            }
            else
            {
                EditActionsSelected?.Invoke();
            }
        }

        private void OnSelectionChanged()
        {
            // The selection is refreshed and the coordinate text rebuilt before listeners run, so
            // they see both up to date.
            SelectionsUpdate();
            SetCoordinateText(null);
            SelectionListChanged?.Invoke(SelectionList);
        }
    }
}
