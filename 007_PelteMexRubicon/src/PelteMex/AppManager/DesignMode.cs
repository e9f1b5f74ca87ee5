using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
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
        private DesignToolType _currentTool = DesignToolType.Selector;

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

        public DesignSelectionList SelectionList { get; } = new DesignSelectionList();

        public event EventHandler SelectionListChanged;

        /// <summary>
        /// The operation in progress, or null.
        /// </summary>
        public Op CurrentUIOp { get; protected set; }

        public DesignToolType CurrentTool
        {
            get => _currentTool;
            set => _currentTool = value;
        }

        /// <summary>
        /// The position and size shown for the selection: the given text, or with null the first
        /// selected atom's box.
        /// </summary>
        public string CoordinateText { get; private set; }

        public void SetCoordinateText(string text)
        {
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
            if (atom == null || SelectionList.Contains(atom))
            {
                return;
            }
            SelectionList.Add(SelectionList.Count == 0 ? SelectionFrameStyle.FirstSelection : SelectionFrameStyle.Selection, atom);
            OnSelectionChanged();
        }

        public void SelectionClear()
        {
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
            CurrentUIOp = op;
            try
            {
                OpResult result = op.Execute();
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
            return _owner.UndoStack?.Undo() ?? false;
        }

        public bool Redo()
        {
            return _owner.UndoStack?.Redo() ?? false;
        }

        public bool AlignAtom(AlignmentType type)
        {
            return DoOp(new AlignmentOp(this, type)) == OpResult.Done;
        }

        public override void OnStart(ApplicationMode prevMode)
        {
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
            Keys modifiers = global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys;
            bool extend = (modifiers & (Keys.Control | Keys.Shift)) != Keys.None;
            if (hit is Page)
            {
                hit = null;
            }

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
            SelectionAdd(hit);
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
        }

        public override void OnMouseDoubleClick(MouseEventArgs e)
        {
        }

        private void OnSelectionChanged()
        {
            SelectionsUpdate();
            SetCoordinateText(null);
            SelectionListChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
