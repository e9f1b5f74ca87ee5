/*
 * Implements switch scanning: screen items are highlighted one row or one item at a time, and one
 * or two switches choose among them. BuildScanModel turns the screen model under the current root
 * atom into a two-dimensional array whose rows are groups, formed from item positions, and whose
 * columns are the items in a group. MoveScanNext advances a small state machine. In Groups state
 * whole rows are highlighted, in GroupItems state single items are, and a Menu state offers Up,
 * Reset or Cancel at the end of a pass. Timer updates drive OnUpdate, and switch events flow
 * through OnSysButtonDown/Up to OnSwitch and DoSwitchAction. A stack of ScanStateItem records lets
 * scanning drill into group atoms and return; MoveScanNext does nothing until BuildScanModel has
 * produced a model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Atom;

namespace PelteMex.Atom
{
    /// <summary>
    /// Implements input via scanning for X-Communicator.
    /// </summary>
    public class InputMethodScanning : InputMethod
    {
        #region Constants

        // settings
        public const string SETTING_TYPE = "ScanType";
        public const string SETTING_PATTERN = "ScanningPattern";
        public const string SETTING_SPEED = "ScanningSpeedMSec";
        public const string SETTING_NUMPASSES = "ScanningNumPasses";
        public const string SETTING_ZOOM = "ScanningZoom";
        public const string SETTING_MENULAYOUT = "ScanningMenuLayout";
        public const string SETTING_POSTPASSACTION = "ScanningPostPassAction";
        public const string SETTING_HOLDTIME = "Switch1HoldTimeMSec";
        public const string SETTING_RELEASETIME = "ScanningReleaseTime";
        /// <summary>
        /// These private keys are read only by ReloadSettings; the two highlight keys are handed to
        /// the base class in the constructor instead of being read here.
        /// </summary>
        private const string SETTING_HIGHLIGHTSTYLE = "ScanningHighlightStyle";
        private const string SETTING_HIGHLIGHTCOLOR = "ScanningHighlightColor";
        private const string SETTING_SCANAFTERPAGECHANGE = "ScanAfterPage";
        private const string SETTING_SCANAFTERSELECTION = "ScanAfterSel";
        private const string SETTING_SCANAFTERSPEAKING = "ScanAfterSpeak";
        private const string SETTING_SCANBUTTONNOACTION = "ScanButtonNoAction";
        private const string SETTING_SCANBUTTONNOLABEL = "ScanButtonNoLabel";
        private const string SETTING_SCANMESSAGEWINDOW = "ScanMsgWnd";
        private const string SETTING_SCANFROMLASTSELECTION = "ScanFromLast";

        // default values
        public const ScanType DEFAULT_SCANTYPE = ScanType.Autoscan;
        public const ScanPattern DEFAULT_PATTERN = ScanPattern.RowColumn;
        public const ScanMenuLayout DEFAULT_MENULAYOUT = ScanMenuLayout.Up;
        public const PostPassAction DEFAULT_POSTPASSACTION = PostPassAction.Up;
        /// <summary>
        /// Milliseconds between autoscan steps, compared in OnUpdate against differences of
        /// Environment.TickCount values.
        /// </summary>
        public const int DEFAULT_SPEED = 1500;
        public const int DEFAULT_NUMPASSES = 2;
        public const bool DEFAULT_ZOOM = false;
        /// <summary>
        /// A hold time of 0 disables the hold-to-act branches in OnUpdate and OnSwitch; any
        /// positive value makes a switch act only after being held that many milliseconds.
        /// </summary>
        public const int DEFAULT_HOLDTIME = 0;
        public const int DEFAULT_RELEASETIME = 0;
        /// <summary>
        /// The pause after entering a new level is the scan speed clamped to this range: a 1500 ms
        /// speed gives a 750 ms pause, a 300 ms speed gives 500 ms, and 600 ms stays 600 ms.
        /// </summary>
        public const int MIN_LEVELINTERVAL = 500;
        public const int MAX_LEVELINTERVAL = 750;
        public const bool DEFAULT_SCANAFTERPAGECHANGE = true;
        public const bool DEFAULT_SCANAFTERSELECTION = true;
        public const bool DEFAULT_SCANAFTERSPEAKING = true;
        public const bool DEFAULT_SCANBUTTONNOACTION = true;
        public const bool DEFAULT_SCANBUTTONNOLABEL = true;
        public const bool DEFAULT_SCANMESSAGEWINDOW = true;
        public const bool DEFAULT_SCANFROMLASTSELECTION = false;

        // states
        public enum ScanningState
        {
            /// <summary>
            /// GetNextState maps None to Groups, while DoSwitchAction resets scanning whenever the
            /// next state would be None.
            /// </summary>
            None,
            /// <summary>Scanning through the item groups of a page.</summary>
            Groups,
            /// <summary>Scanning through the items in the current group.</summary>
            GroupItems,
            /// <summary>Scanning through the items in a screen element.</summary>
            Item,
            /// <summary>Clicking on the current item/screen element.</summary>
            Select,
            /// <summary>
            /// Set only by ShowMenu, which saves the state it replaces in _prevMenuScanState so
            /// closing the menu can restore it.
            /// </summary>
            Menu,
            /// <summary>Making a menu selection.</summary>
            MenuSelect
        }

        /// <summary>
        /// Snapshot of one scan level, pushed by PushState and restored by PopState, so Up can
        /// return to the parent root atom, state and indices.
        /// </summary>
        protected class ScanStateItem
        {
            public Atom TopScanAtom { get; set; }
            public ScanningState State { get; set; }
            public int GroupIndex { get; set; }
            public int ItemIndex { get; set; }
            
            public ScanStateItem(Atom topScanAtom, ScanningState state, int groupIndex, int itemIndex)
            {
                TopScanAtom = topScanAtom;
                State = state;
                GroupIndex = groupIndex;
                ItemIndex = itemIndex;
            }
        }

        // menu options
        public enum ScanAction
        {
            /// <summary>
            /// Handled by TakeMenuAction: Up pops one level, Reset restarts from the top level, and
            /// Cancel passes a cancel selection with no item to the base OnSelect.
            /// </summary>
            Up,
            Reset,
            Cancel
        }

        /// <summary>
        /// Produced by OnSysButtonDown and OnSysButtonUp from the scan-select and device-switch
        /// buttons and consumed by OnSwitch.
        /// </summary>
        protected enum ScanningInput
        {
            Switch1Down,
            Switch1Up,
            Switch2Down,
            Switch2Up
        }

        /// <summary>
        /// Working record used only while building the scan model; a GroupIndex of -1 means
        /// FindWithinThreshold has not yet placed the item in a group.
        /// </summary>
        protected class ScanModelItem
        {
            public int GroupIndex { get; set; }
            public int ItemIndex { get; set; }
            public IScreenModelItem ScreenItem { get; set; }

            public ScanModelItem()
            {
            }

            public ScanModelItem(int groupIdx, int itemIdx, IScreenModelItem screenItem)
            {
                GroupIndex = groupIdx;
                ItemIndex = itemIdx;
                ScreenItem = screenItem;
            }
        }

        /// <summary>
        /// Collects the scan items of one page, or of all non-custom pages merged, so each block is
        /// sorted and grouped on its own; NumGroups is how many rows the block adds to the scan
        /// model.
        /// </summary>
        private class PageScanItem
        {
            public readonly Page Page;
            public readonly List<ScanModelItem> ScanItemList;
            public int NumGroups;
            public bool ContainsTargets;

            public PageScanItem(Page page, int numItems)
            {
                Page = page;
                // A positive count only presizes the list; zero falls back to the default
                // capacity.
                ScanItemList = numItems > 0 ? new List<ScanModelItem>(numItems) : new List<ScanModelItem>();
            }
        }

        /// <summary>
        /// Entries are created by the scanning helper's GetMenuItem; SpeakingText is what
        /// SpeakMenuItem hands to the sound manager when audio cues are on.
        /// </summary>
        public class ScanMenuItem
        {
            public ScanAction Action { get; set; }
            public string SpeakingText { get; set; }

            public ScanMenuItem(ScanAction action, string speakingText)
            {
                Action = action;
                SpeakingText = speakingText;
            }
        }

        /// <summary>
        /// Additional things that are appended to the menu
        /// </summary>
        public enum ScanMenuLayout
        {
            /// <summary>No additional things appended to the menu</summary>
            None,
            /// <summary>'Up' action is added at the end of the menu</summary>
            Up,
            /// <summary>'Restart' (reset) action is added at the end of the menu</summary>
            Reset,
            /// <summary>'Up' and 'Restart' (reset) actions are added at the end of the menu, respectively</summary>
            Both
        }

        /// <summary>
        /// Read by UpdateScanLocation when the pass limit is reached: Up pops to the parent level
        /// when one exists and otherwise resets, Reset resets, and Stop resets and then sets
        /// _waitForSwitch so scanning halts until the next switch event.
        /// </summary>
        public enum PostPassAction
        {
            Up,
            Reset,
            Stop
        }

        /// <summary>
        /// SingleSwitch and DoubleSwitch share the underlying values of Autoscan and TwoSwitch, so
        /// settings stored under either name compare equal.
        /// </summary>
        public enum ScanType
        {
            Autoscan,
            TwoSwitch,
            SingleSwitch = Autoscan,
            DoubleSwitch = TwoSwitch
        }

        /// <summary>
        /// RowColumn groups items into horizontal rows, ColumnRow into vertical columns, and Linear
        /// makes each item its own row ordered by ScanOrder; BuildScanModel chooses the sort and
        /// grouping from this.
        /// </summary>
        public enum ScanPattern
        {
            RowColumn,
            ColumnRow,
            Linear
        }
        #endregion

        #region Members

        /// <summary>
        /// Sentinel -1 meaning a timer is not running (_scanPassStart, _levelDelayStart, the switch
        /// start times), a menu or scan index is unset, or an atom has no ScanOrder.
        /// </summary>
        protected const int RESET_VAL = -1;
        private int _holdTime;
        /// <summary>
        /// Blocks a second hold action until the switch is released; set when a hold completes in
        /// OnUpdate and cleared by Switch1Up or Switch2Up in OnSwitch.
        /// </summary>
        private bool _waitForRelease;
        /// <summary>
        /// Environment.TickCount when switch 1 or switch 2 went down in hold mode, or RESET_VAL
        /// when the switch is not being timed.
        /// </summary>
        private int _sw1Start;
        private int _sw2Start;

        /// <summary>
        /// Fractions of an anchor item's height (or width for ColumnRow) that bound the band
        /// FindWithinThreshold uses to decide which items share the anchor's group.
        /// </summary>
        protected float _rangeStart = 0.05f;
        protected float _rangeEnd = 0.95f;
        /// <summary>
        /// Rows are groups and columns are items within a group; each row is filled from index 0
        /// with no gaps, so the first null cell ends a row, which GetNumGroupItems relies on.
        /// </summary>
        protected IScreenModelItem[,] _scanModel;
        protected ScanMenuLayout _menuLayout = ScanMenuLayout.Up;
        /// <summary>
        /// TickCount at which the current autoscan step began; RESET_VAL pauses stepping, which
        /// ScanInProgress reports.
        /// </summary>
        protected int _scanPassStart;
        /// <summary>
        /// TickCount at which a new level was entered; while it is set, OnUpdate waits out the
        /// clamped level interval before restarting the step timer.
        /// </summary>
        protected int _levelDelayStart;
        protected ScanningState _scanState;
        protected ScanningState _prevMenuScanState;
        protected ScanMenuItem[] _scanMenu;
        /// <summary>
        /// Null means no menu entry is highlighted yet, so the next MoveMenuNext starts at entry 0.
        /// </summary>
        protected int? _curMenuIdx;
        /// <summary>
        /// Position handed to the helper when the menu is shown, taken from the top-left of the
        /// last highlighted item's bounding box.
        /// </summary>
        protected int _currMenuX;
        protected int _currMenuY;
        /// <summary>
        /// Atom whose children are currently scanned; null means the main window, which
        /// BuildScanModel treats as the top level.
        /// </summary>
        protected Atom _topScanAtom;
        protected IScreenModelItem _curItem;
        /// <summary>
        /// Start at -1 after a reset so UpdateScanLocation's first increment lands on index 0.
        /// </summary>
        protected int _curGroupIndex;
        protected int _curItemIndex;
        /// <summary>
        /// Completed sweeps over the rows and over the items of a row, compared against _numPasses
        /// in UpdateScanLocation.
        /// </summary>
        protected int _curRowPass;
        protected int _curColPass;
        protected ScanType _scanType;
        protected ScanPattern _initScanPattern;
        protected int _scanInterval;
        protected int _numPasses;
        protected bool _zoom;
        protected bool _speakCue;
        protected PostPassAction _postPassAction;
        protected bool _scanAfterPageChange;
        protected bool _scanAfterSelection;
        protected bool _scanAfterSpeaking;
        protected bool _scanButtonNoAction;
        protected bool _scanButtonNoLabel;
        protected bool _scanMessageWindow;
        protected bool _scanFromLastSelection;
        /// <summary>
        /// One entry per level; Reset at top level leaves exactly one entry, and a count of 1 is
        /// treated as having no parent level by ShouldShowMenu, BuildMenu and UpdateScanLocation.
        /// </summary>
        protected Stack<ScanStateItem> _stateStack;
        protected IScanningHelper _scanningHelper;
        /// <summary>
        /// Set by the Stop post-pass action; while true MoveScanNext does nothing, and the next
        /// OnSwitch call only clears it.
        /// </summary>
        protected bool _waitForSwitch;
        private Rectangle _menuAtomRect;
        #endregion

        #region Properties
        public ScanningState ScanState { get { return _scanState; } }

        /// <summary>
        /// Gets the _scanMenu variable.
        /// </summary>
        public ScanMenuItem[] ScanMenu
        {
            get { return _scanMenu; }
        }

        public int? CurMenuIdx
        {
            get { return _curMenuIdx; }
        }

        public Rectangle ScreenRect
        {
            // Screen bounds of the atom this input method is attached to.
            get { return _targetAtom.ScreenRect; }
        }

        /// <summary>
        /// True while the pause after entering a new level is still running.
        /// </summary>
        private bool WaitingOnLevelDelay { get { return _levelDelayStart != RESET_VAL; } }

        /// <summary>
        /// False after DoSwitchAction pauses stepping for a level change, until OnUpdate finishes
        /// the level delay and restarts the step timer.
        /// </summary>
        private bool ScanInProgress { get { return _scanPassStart != RESET_VAL; } }
        #endregion

        #region Constructors
        public InputMethodScanning(IInputHandler inputHandler, Atom atom)
            : base(inputHandler, atom)
        {
            // The base class is given this method's own highlight setting keys before settings are
            // loaded.
            _type = InputMethodType.Scanning;
            Setting_HighlightColor = SETTING_HIGHLIGHTCOLOR;
            Setting_HighlightStyle = SETTING_HIGHLIGHTSTYLE;

            // Timers start unset, so autoscan does not step until Reset, PopState or the end of a
            // level delay starts the step timer.
            _scanPassStart = RESET_VAL;
            _levelDelayStart = RESET_VAL;
            _sw1Start = RESET_VAL;
            _sw2Start = RESET_VAL;
            _stateStack = new Stack<ScanStateItem>();
            ReloadSettings();
            _scanningHelper = ScanningHelperFactory.Create();
            // Menu choices made through the helper arrive at TakeMenuAction through this handler,
            // the same place a switch selection of a menu entry ends up.
            _scanningHelper.OnScanAction += _scanningHelper_OnScanAction;
            METHODNAME = "InputMethodScanning";
        }
        #endregion

        /// <summary>
        /// Highlights the provided screen/atom, and unhighlights all other items as appropriate.  Also passes the 
        /// current values of _highlightColor and _highlightStyle to the item being highlighted.
        /// </summary>
        /// <param name="item">IScreenModelItem to highlight</param>
        /// <param name="highlight">True to highlight the atom, false to unhighlight</param>
        protected override void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent,
            bool isZoomed = false, bool suppressAudioCue = false)
        {
            // don't highlight if the item is null
            if (item == null)
            {
                return;
            }

            // Zoom, highlight state, style and color are written to the item before the base call,
            // so the base works with the item's current highlight information.
            item.Zoomed = isZoomed;
            item.Highlighted = highlight;
            item.HighlightStyle = _highlightInfo.Style;
            item.HighlightColor = _highlightInfo.Color;
            base.HighlightItem(item, highlight, doHighlightEvent, isZoomed, suppressAudioCue);
        }

        #region Settings
        /// <summary>
        /// Take settings values from file/registry and assign to properties.
        /// </summary>
        public override void ReloadSettings()
        {
            // load scanning interval
            _scanInterval = PelteMex.LWData.LWDataManager.Settings.GetInteger(SETTING_SPEED, DEFAULT_SPEED);

            // load scan pattern
            _initScanPattern = PelteMex.LWData.LWDataManager.Settings.GetEnum<ScanPattern>(SETTING_PATTERN, ScanPattern.RowColumn);

            // load number of scanning passes
            _numPasses = PelteMex.LWData.LWDataManager.Settings.GetInteger(SETTING_NUMPASSES, DEFAULT_NUMPASSES);

            // load "zoom" highlight option
            _zoom = PelteMex.LWData.LWDataManager.Settings.GetBoolean(SETTING_ZOOM, DEFAULT_ZOOM);

            // load scan type
            _scanType = PelteMex.LWData.LWDataManager.Settings.GetEnum<ScanType>(SETTING_TYPE, DEFAULT_SCANTYPE);

            // load "menu layout" setting
            _menuLayout = PelteMex.LWData.LWDataManager.Settings.GetEnum<ScanMenuLayout>(SETTING_MENULAYOUT, DEFAULT_MENULAYOUT);

            // load post pass action
            _postPassAction = PelteMex.LWData.LWDataManager.Settings.GetEnum<PostPassAction>(SETTING_POSTPASSACTION, DEFAULT_POSTPASSACTION);

            // load hold time        
            _holdTime = PelteMex.LWData.LWDataManager.Settings.GetInteger(SETTING_HOLDTIME, DEFAULT_HOLDTIME);

            // load page scan option
            _scanAfterPageChange = PelteMex.LWData.LWDataManager.Settings.GetBoolean(SETTING_SCANAFTERPAGECHANGE, DEFAULT_SCANAFTERPAGECHANGE);

            // load post selection scan option
            _scanAfterSelection = PelteMex.LWData.LWDataManager.Settings.GetBoolean(SETTING_SCANAFTERSELECTION, DEFAULT_SCANAFTERSELECTION);

            // load post speaking (press) scan option
            _scanAfterSpeaking = PelteMex.LWData.LWDataManager.Settings.GetBoolean(SETTING_SCANAFTERSPEAKING, DEFAULT_SCANAFTERSPEAKING);
            
            // load the "don't scan if button has no action" setting
            _scanButtonNoAction = PelteMex.LWData.LWDataManager.Settings.GetBoolean(SETTING_SCANBUTTONNOACTION, DEFAULT_SCANBUTTONNOACTION);
            
            // load the "don't scan if button has no label and is not a group type" setting
            _scanButtonNoLabel = PelteMex.LWData.LWDataManager.Settings.GetBoolean(SETTING_SCANBUTTONNOLABEL, DEFAULT_SCANBUTTONNOLABEL);
            
            // load the setting for scanning using the message window
            _scanMessageWindow = PelteMex.LWData.LWDataManager.Settings.GetBoolean(SETTING_SCANMESSAGEWINDOW, DEFAULT_SCANMESSAGEWINDOW);

            // load the setting for scanning from last selection
            _scanFromLastSelection = PelteMex.LWData.LWDataManager.Settings.GetBoolean(SETTING_SCANFROMLASTSELECTION, DEFAULT_SCANFROMLASTSELECTION);

            // load voice cue setting from the app manager's settings cache
            if (_mainWindow?.AppMngr != null)
            {
                // Only refreshed when the main window and its app manager exist; otherwise the
                // previous _speakCue value is kept.
                _speakCue = _mainWindow.AppMngr.SettingsCache.SpeakAudioCue;
            }

            if (_targetAtom != null)
            {
                // load switch1 key (default: left arrow)
                PelteMex.LWData.LWDataManager.Settings.GetInteger(SETTING_SWITCH1KEY, 37);

                // load switch2 key (only loaded for two-switch scanning, default: right arrow)
                if (_scanType == ScanType.TwoSwitch)
                    PelteMex.LWData.LWDataManager.Settings.GetInteger(SETTING_SWITCH2KEY, 39);
            }

            //Call base
            base.ReloadSettings();
        }
        #endregion

        /// <summary>
        /// Called when this input method is triggered for updating.
        /// </summary>
        protected override void OnUpdate()
        {
            // One TickCount reading is used for every comparison in this update so all checks
            // agree on the same moment.
            int currTime = Environment.TickCount;

            // hold for select portion
            if (_holdTime > 0 && !_waitForRelease)
            {
                // In hold mode the model is built and the first step taken lazily, on the first
                // update that finds the screen model empty.
                if (_screenModel.Count == 0)
                {
                    BuildScanModel();
                    MoveScanNext();
                }

                // Switch 1 held: once the hold time passes, the action fires once and
                // _waitForRelease keeps it from repeating until release. In autoscan switch 1 acts
                // on the highlighted row or item; in two-switch mode it only steps the scan.
                if (_sw1Start != RESET_VAL)
                {
                    // The float value feeds the progress percentage below, while the threshold
                    // test uses the integer difference.
                    float elapsed = currTime - _sw1Start;
                    if (currTime - _sw1Start >= _holdTime)
                    {
                        _sw1Start = RESET_VAL;
                        _waitForRelease = true;
                        DePendingSelectAll();
                        if (_scanType == ScanType.Autoscan)
                        {
                            DoSwitchAction();
                        }
                        else
                        {
                            MoveScanNext();
                        }
                        return;
                    }

                    // update pending select percentages
                    List<IScreenModelItem> items = new List<IScreenModelItem>();
                    // While rows are scanned the whole highlighted row shows the hold progress; in
                    // any other state only the current item does.
                    if (_scanState == ScanningState.Groups)
                    {
                        int numItems = GetNumGroupItems(_curGroupIndex);
                        for (int i = 0; i < numItems; i++)
                        {
                            IScreenModelItem item = _scanModel[_curGroupIndex, i];
                            if (item != null)
                            {
                                items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        if (_curItem != null)
                        {
                            items.Add(_curItem);
                        }
                    }
                    // For example, a 1000 ms hold time with the switch held 250 ms gives 25%. In
                    // two-switch mode switch 1 steps rather than acts, and the value counts down
                    // instead, giving 75%.
                    int percentage = (int)(elapsed / (float)_holdTime * 100);
                    if (_scanType != ScanType.Autoscan)
                    {
                        percentage = 100 - percentage;
                    }

                    foreach (IScreenModelItem item in items)
                    {
                        if (item != null)
                        {
                            item.HighlightColor = HighlightInfo.Color;
                            item.PendingSelectionPercentage = percentage;
                        }
                    }

                    return;
                }

                else if (_sw2Start != RESET_VAL)
                {
                    // Switch 2 held: when the hold time passes, DoSwitchAction acts on the current
                    // row or item whatever the scan type, and the pending percentage here always
                    // counts up.
                    float elapsed = (float)(currTime - _sw2Start);
                    if (elapsed >= (float)_holdTime)
                    {
                        _sw2Start = RESET_VAL;
                        _waitForRelease = true;
                        DePendingSelectAll();
                        DoSwitchAction();
                        return;
                    }

                    // update pending select percentages
                    List<IScreenModelItem> items = new List<IScreenModelItem>();
                    if (_scanState == ScanningState.Groups)
                    {
                        int numItems = GetNumGroupItems(_curGroupIndex);
                        for (int i = 0; i < numItems; i++)
                        {
                            IScreenModelItem item = _scanModel[_curGroupIndex, i];
                            if (item != null)
                            {
                                items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        if (_curItem != null)
                        {
                            items.Add(_curItem);
                        }
                    }
                    int percentage = (int)(elapsed / _holdTime * 100);
                    foreach (IScreenModelItem item in items)
                    {
                        if (item != null)
                        {
                            item.HighlightColor = HighlightInfo.Color;
                            item.PendingSelectionPercentage = percentage;
                        }
                    }
                    return;
                }
            }

            // Everything below is timed stepping; two-switch mode steps only through switch 1
            // presses.
            if (_scanType != ScanType.Autoscan)
                return; // autoscan only

            // Wait for level delay to complete if we're moving to a new level

            if (WaitingOnLevelDelay)
            {
                // The level pause is the scan interval clamped to 500..750 ms. When it ends the
                // step timer restarts from now, and the interval check below then returns, so the
                // first position of the new level stays highlighted for a full interval.
                int levelInterval = _scanInterval;
                if (levelInterval < MIN_LEVELINTERVAL)
                {
                    levelInterval = MIN_LEVELINTERVAL;
                }
                if (levelInterval > MAX_LEVELINTERVAL)
                {
                    levelInterval = MAX_LEVELINTERVAL;
                }

                if (currTime - _levelDelayStart >= levelInterval)
                {
                    _scanPassStart = Environment.TickCount;
                    _levelDelayStart = RESET_VAL;
                }
                else
                {
                    return;
                }
            }

            // Ignore update if scan has been paused

            if (!(ScanInProgress))
            {
                return;
            }
            
            // Ignore update if not at next scan item yet
            
            if (currTime - _scanPassStart < _scanInterval)
            {
                return;
            }
            
            // Move scan to the next item

            _scanPassStart = Environment.TickCount;
            // The step timer was restarted just above, before any model building, so the time
            // spent building does not shorten the next step.
            if (_screenModel.Count == 0)
            {
                // Updates must be coming in before we've had a chance to
                // set up the scan model.  Build a scan model before scanning.
                BuildScanModel();
            }
            // MoveScanNext highlights the next row or item, or at the end of a pass may reset, pop
            // a level or open the menu.
            MoveScanNext();
        }

        /// <summary>
        /// The public reset always returns to the top level by passing no start item.
        /// </summary>
        public override void Reset(ScreenModelFlags flags)
        {
            Reset(null, flags);
        }

        /// <summary>
        /// Drills into startItem using the model flags already in force.
        /// </summary>
        private void Reset(IScreenModelItem startItem)
        {
            Reset(startItem, _modelFlags);
        }

        /// <summary>
        /// A null startItem restarts at the top level: the stack is cleared and one state pushed,
        /// leaving a count of 1, and _scanModel stays null until OnUpdate or OnSwitch calls
        /// BuildScanModel. A non-null item makes its atom the new root and rebuilds the model at
        /// once.
        /// </summary>
        private void Reset(IScreenModelItem startItem, ScreenModelFlags flags)
        {
            bool wasTopLevel = startItem == null;

            base.Reset(flags);

            if (wasTopLevel)
            {
                _stateStack.Clear();
                _topScanAtom = null;
            }
            else
            {
                // Reads _curItem before it is cleared below; SelectCurrent passes _curItem as
                // startItem, so this is the group atom being drilled into.
                _topScanAtom = _curItem.TargetAtom; 
            }

            // Closing the menu restores _scanState from _prevMenuScanState, so this must run
            // before ResetScanState sets Groups.
            ShowMenu(false);

            if (wasTopLevel)
            {
                // push on new state so we can effectively clear before rebuilding the model.
                PushState();
            }

            _scanModel = null;
            _curItem = null;
            _curRowPass = 0;
            _curColPass = 0;
            _curGroupIndex = -1; 
            _curItemIndex = -1; 
            _currMenuX = 0;
            _currMenuY = 0;
            // The step timer starts now, so autoscan resumes one full interval later.
            _scanPassStart = Environment.TickCount;
            _sw1Start = _sw2Start = RESET_VAL;
            // Clears any pending Stop wait; UpdateScanLocation sets it again after calling Reset
            // when the Stop action applies.
            _waitForSwitch = false;
            ResetScanState();

            if (!wasTopLevel)
            {
                BuildScanModel();
            }
        }

        /// <summary>
        /// Scan-select and device-switch buttons become switch-down input for scanning; every other
        /// button goes to the base class unchanged.
        /// </summary>
        public override void OnSysButtonDown(SysButton eBtn)
        {
            switch(eBtn)
            {
                case SysButton.ScanSelect1:
                case SysButton.DeviceSwitch1:
                    OnSwitch(ScanningInput.Switch1Down);
                    break;

                case SysButton.ScanSelect2:
                case SysButton.DeviceSwitch2:
                    OnSwitch(ScanningInput.Switch2Down);
                    break;

                default:
                    base.OnSysButtonDown(eBtn);
                    break;
            }
        }

        /// <summary>
        /// Mirrors OnSysButtonDown for releases, which matter mainly in hold mode and for the
        /// two-switch start-up check.
        /// </summary>
        public override void OnSysButtonUp(SysButton eBtn)
        {
            switch (eBtn)
            {
                case SysButton.ScanSelect1:
                case SysButton.DeviceSwitch1:
                    OnSwitch(ScanningInput.Switch1Up);
                    break;

                case SysButton.ScanSelect2:
                case SysButton.DeviceSwitch2:
                    OnSwitch(ScanningInput.Switch2Up);
                    break;

                default:
                    base.OnSysButtonUp(eBtn);
                    break;
            }
        }

        /// <summary>
        /// If the input method gets a mouse up, the current scan item was probably selected, so we want to reset.
        /// </summary>
        /// <param name="e"></param>
        public override void OnMouseUp(MouseEventArgs e)
        {
            Reset();
            base.OnMouseUp(e);
        }

        #region Scanning

        /// <summary>
        /// Without a hold time a press acts at once: in autoscan switch 1 selects, and in
        /// two-switch mode switch 1 steps and switch 2 selects. With a hold time, down and up
        /// events only start and stop timers, and OnUpdate decides when a hold completes.
        /// </summary>
        protected void OnSwitch(ScanningInput inputType)
        {
            Log(string.Format("OnSwitch(): input type is {0}.", inputType));
            
            // After a Stop post-pass action the first input event of any kind only clears the wait
            // and is otherwise ignored.
            if (_waitForSwitch)
            {
                _waitForSwitch = false;
                return;
            }

            // hold time logic take precedence (no matter what scan type)
            if (_holdTime > 0)
            {
                // start timing
                if (inputType == ScanningInput.Switch1Down && _sw1Start == RESET_VAL)
                    _sw1Start = Environment.TickCount;
                // end
                if (inputType == ScanningInput.Switch1Up)
                {
                    // Releasing cancels a hold in progress and allows the next hold to act again.
                    _sw1Start = RESET_VAL;
                    _waitForRelease = false;
                }

                // start timing
                if (inputType == ScanningInput.Switch2Down && _sw2Start == RESET_VAL)
                    _sw2Start = Environment.TickCount;
                // end
                if (inputType == ScanningInput.Switch2Up)
                {
                    _sw2Start = RESET_VAL;
                    _waitForRelease = false;
                }
            }
            else
            {
                // If two-switch mode and we have no scan model, then we haven't begun scanning yet, After the first
                // Switch 2 up (key up), we build a scan model and start scanning.
                if (_scanType == ScanType.TwoSwitch)
                {
                    // With an empty screen model a stray switch 2 release is ignored, while any
                    // other event builds the model first and gives up if nothing can be scanned.
                    if (_screenModel.Count == 0)
                    {
                        if (inputType == ScanningInput.Switch2Up)
                        {
                            // Wait for the next switch down to start
                            return;
                        }

                        BuildScanModel();
                        
                        if (_screenModel.Count == 0)
                        {
                            // No scan items
                            return;
                        }
                    }

                    // Now that we have our scan model, start the scanning when switch 1 is pressed
                    if (inputType == ScanningInput.Switch1Down)
                    {
                        // In two-switch mode switch 1 only steps the scan and never selects.
                        MoveScanNext();
                        return;
                    }
                }
                
                // Stop scanning if there are no items to scan
                if (_screenModel.Count == 0)
                {
                    return;
                }

                // Select the current item when switch 1 is pressed (autoscan or
                // switch 2 is pressed (two-switch).  
                if (inputType == ScanningInput.Switch1Down || (_scanType == ScanType.TwoSwitch 
                    && inputType == ScanningInput.Switch2Down))
                {
                    // Other inputs, including every switch release, fall through without action.
                    DoSwitchAction();
                }
            }
        }

        /// <summary>
        /// Advances the state machine one level. Groups becomes GroupItems so the chosen row is
        /// scanned item by item, GroupItems selects the current item, Menu selects the highlighted
        /// entry, and any other state resets. Entering a new level pushes the old state, pauses
        /// stepping and starts the level delay that OnUpdate waits out before resuming.
        /// </summary>
        private void DoSwitchAction()
        {
            ScanningState nextState = GetNextState();
            
            switch (nextState)
            {
                case ScanningState.None:
                    Reset();
                    break;
                case ScanningState.Select:
                    SelectCurrent(true);
                    break;
                case ScanningState.MenuSelect:
                    SelectCurMenuItem();
                    break;
                default:
                    PushState();
                    _scanState = nextState;
                    _scanPassStart = RESET_VAL;
                    _sw1Start = _sw2Start = RESET_VAL;
                    // MoveScanNext runs with the new state before the level delay starts, so the
                    // next position is highlighted at once rather than after the pause.
                    MoveScanNext();
                    _levelDelayStart = Environment.TickCount;
                    break;
            }
        }

        /// <summary>
        /// Group items are drilled into: the item's atom becomes the new root, the model is rebuilt
        /// and scanning resumes after a level delay. Other items are clicked with a synthetic
        /// left-button event at the center of their bounding box. pushState is false when
        /// MoveScanNext selects a lone item by itself.
        /// </summary>
        protected void SelectCurrent(bool pushState)
        {
            if (_curItem == null)
            {
                return;
            }

            // If shared item that doesn't support selection, reset.
            if (_curItem.TargetAtom == null)
            {
                // An item with no target atom can be neither clicked nor drilled into, so scanning
                // restarts from the top level.
                Reset();
                return;
            }

            if ((_curItem.Flags & ScreenModelItemFlags.IsGroup) != 0)
            {
                if (pushState)
                {
                    PushState();
                }

                // Update screen model for group screen
                Reset(_curItem);
                MoveScanNext();
                _levelDelayStart = Environment.TickCount;
            }
            else
            {
                // Atom: click at center of item's bounding box
                Rectangle rc = _curItem.BoundingBox;
                // For example, a box at (100, 40) sized 60 by 20 is clicked at (130, 50).
                int xPos = rc.X + rc.Width / 2;
                int yPos = rc.Y + rc.Height / 2;
                DoSelection(_curItem, new PelteMex.AtlasCore.Base.Input.MouseEventArgs(
                    PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Left, 0, xPos, yPos, 0));
            }
        }

        /// <summary>
        /// One scan step: the current item is unhighlighted and cleared, then either the open menu
        /// advances or the next row or item is chosen. AutoUpdateHighlight stays off during the
        /// step and is turned back on at each exit after it is switched off.
        /// </summary>
        protected void MoveScanNext()
        {
            if (_scanModel == null)
            {
                return;
            }

            // While a Stop post-pass wait is pending nothing moves.
            if (_waitForSwitch)
            {
                return;
            }

            AutoUpdateHighlight = false;

            Log("MoveScanNext(): begun. ScanState==" + _scanState.ToString());

            IScreenModelItem lastItem = null;

            if (_curItem != null)
            {
                if (_curItem.TargetAtom != null)
                {
                    _menuAtomRect = _curItem.TargetAtom.ScreenRect;
                }
                else
                {
                    _menuAtomRect.Width = 0; 
                }
                HighlightItem(_curItem, false, true, false, false);
                _curItem = null;
            }

            // Every row member highlighted in the previous step and every hold progress value are
            // cleared, not only the current item.
            UnhighlightAll();
            DePendingSelectAll();

            // When the menu is open, this step only moves within the menu.
            if (MoveMenuNext())
            {
                AutoUpdateHighlight = true;
                return;
            }

            // If we only have one scan level left, don't scan the groups
            if (_scanState == ScanningState.Groups && _scanModel.GetUpperBound(0) == 0 && GetNumGroupItems(0) > 1)
            {
                // A model with a single row of several items skips row scanning and scans row 0
                // item by item; a single row with a single item still goes through row scanning,
                // which makes that item current.
                _curGroupIndex = 0;
                _scanState = ScanningState.GroupItems;
            }

            switch (_scanState)
            {
                case ScanningState.Groups: // first phase
                    // Advances _curGroupIndex, wrapping and counting a pass after the last row;
                    // false means the pass limit or the menu took over and nothing is highlighted
                    // here.
                    if (!UpdateScanLocation(ref _curRowPass, ref _curGroupIndex, _scanModel.GetUpperBound(0)))
                    {
                        AutoUpdateHighlight = true;
                        Log("MoveScanNext(): exited due to no group scan location update.");
                        return;
                    }

                    // Highlight all the items in the next row                
                    int numItems = GetNumGroupItems(_curGroupIndex);

                    Log("MoveScanNext(): number of items in group " + _curGroupIndex + " is " + numItems);

                    // Every item of the row is highlighted; only the first may zoom and only the
                    // first plays the audio cue, so the row is announced once.
                    for (int i = 0; i < numItems; i++)
                    {
                        IScreenModelItem item = _scanModel[_curGroupIndex, i];
                        if (item == null)
                        {
                            Log("MoveScanNext(): broke group scan due to null item.");
                            break;
                        }

                        lastItem = item;

                        if (numItems == 1)
                        {
                            Log("MoveScanNext(): only one item in current group.");
                            _curItem = item;
                        }

                        bool zoomCtrl = i == 0 && _zoom;
                        bool suppressAudio = i > 0;
                        HighlightItem(item, true, true, zoomCtrl, suppressAudio);
                    }

                    break;

                case ScanningState.GroupItems:
                    {
                        // Steps _curItemIndex through the current row, wrapping and counting item
                        // passes; a -1 count for a missing row also ends the step.
                        int numItemsCtrls = GetNumGroupItems(_curGroupIndex);
                        if (numItemsCtrls <= 0)
                        {
                            AutoUpdateHighlight = true;
                            Log("MoveScanNext(): exited due to no items.");
                            return;
                        }

                        if (!UpdateScanLocation(ref _curColPass, ref _curItemIndex, numItemsCtrls - 1))
                        {
                            AutoUpdateHighlight = true;
                            Log("MoveScanNext(): exited due to nothing to update.");
                            return;
                        }

                        IScreenModelItem item = _scanModel[_curGroupIndex, _curItemIndex];
                        if (item == null)
                        {
                            AutoUpdateHighlight = true;
                            Log("MoveScanNext(): exited due to no group_item.");
                            return;
                        }

                        _curItem = item;
                        lastItem = item;

                        // A row with one item is selected without waiting for another press;
                        // longer rows highlight the item and wait for a switch.
                        if (numItemsCtrls > 1)
                        {
                            Log(string.Format("MoveScanNext(): in group items for group {0}, highlighting item with index {1}.",
                                                        _curGroupIndex, _curItemIndex));
                            HighlightItem(item, true, true, _zoom);
                        }
                        else
                        {
                            AutoUpdateHighlight = true;
                            SelectCurrent(false);
                        }

                        break;
                    }

                default:
                    // States other than Groups and GroupItems, such as None, restart scanning from
                    // the top level.
                    Log("MoveScanNext(): calling Reset() because something went wrong.");
                    // Something not right...
                    Reset();
                    break;
            }

            if (lastItem != null)
            {
                // The menu, if shown next, is placed at the top-left of the last highlighted item.
                _currMenuX = lastItem.BoundingBox.X;
                _currMenuY = lastItem.BoundingBox.Y;
            }

            AutoUpdateHighlight = true;

            Log("MoveScanNext(): completed.");
        }

        private void DePendingSelectAll()
        {
            // Zeroes the hold progress of every screen model item under the screen model lock.
            if (_screenModel.Count > 0)
            {
                lock (_screenModelLock)
                {
                    foreach (IScreenModelItem item in _screenModel)
                    {
                        item.PendingSelectionPercentage = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Advances an index by one within 0..maxLocIdx and counts a pass when it wraps to 0. With
        /// _numPasses 2 and three rows, indices 0,1,2 run in pass 0 and again in pass 1; the next
        /// wrap makes the count 2 and the pass limit applies. A _numPasses of 0 or less never ends
        /// scanning. Returns false when the caller should highlight nothing.
        /// </summary>
        private bool UpdateScanLocation(ref int curPass, ref int curLocIdx, int maxLocIdx)
        {
            // Move scan to next location, report if scan off end of grid
            curLocIdx = curLocIdx + 1;
            if (curLocIdx <= maxLocIdx)
            {
                return true;
            }

            // End of super topic row/col (or group row/col) most likely

            curLocIdx = 0;
            curPass++;
            
            // At the pass limit scanning pops to the parent level when Up is configured and a
            // parent exists, and resets otherwise; Stop sets its wait only after Reset, because
            // Reset clears it.
            if (_numPasses > 0 && curPass > _numPasses - 1)
            {
                // Off end of grid
                if (_postPassAction == PostPassAction.Up && _stateStack.Count > 1)
                {
                    PopState();
                }
                else
                {
                    Reset();
                }

                if (_postPassAction == PostPassAction.Stop)
                {
                    _waitForSwitch = true;
                }

                return false;
            }
            
            // At the end of each pass before the last, the menu opens if configured; the index is
            // set to -1 so the next step after the menu closes starts again at 0.
            if (ShouldShowMenu())
            {
                // reset the location so the next scan step starts at the first index again
                curLocIdx = RESET_VAL;
                ShowMenu(true);
                return false;
            }

            return true;
        }

        protected void ResetScanState()
        {
            _scanState = ScanningState.Groups;
        }

        /// <summary>
        /// Maps the current state to what a switch press should do; Select, Item and MenuSelect are
        /// not listed and give None, which DoSwitchAction turns into a reset.
        /// </summary>
        protected ScanningState GetNextState()
        {
            switch (_scanState)
            {
                case ScanningState.None:
                    return ScanningState.Groups;
                case ScanningState.Groups:
                    return ScanningState.GroupItems;
                case ScanningState.GroupItems:
                    return ScanningState.Select;
                case ScanningState.Menu:
                    return ScanningState.MenuSelect;
                default:
                    return ScanningState.None;
            }
        }

        /// <summary>
        /// The menu opens at a pass end when a layout is configured and a parent level exists, or
        /// whenever the model flags mark a drag target, which adds a Cancel entry.
        /// </summary>
        private bool ShouldShowMenu()
        {
            return ((_menuLayout != ScanMenuLayout.None && _stateStack.Count > 1) ||
                    ((_modelFlags & ScreenModelFlags.DragTarget) != 0));
        }

        private void PushState()
        {
            // Saves the root atom, state and indices of the level being left so PopState can
            // return to it.
            _stateStack.Push(new ScanStateItem(_topScanAtom, _scanState, _curGroupIndex, _curItemIndex));
        }

        /// <summary>
        /// Returns to the previous level: closes the menu, clears the screen and scan models, and
        /// restores the saved root, state and indices, clearing the index of the level being
        /// rescanned so it starts from its beginning. Stack.Pop throws on an empty stack; the shown
        /// callers only pop when a parent level exists or an Up entry was offered.
        /// </summary>
        private void PopState()
        {
            // ShowMenu(false) restores _prevMenuScanState, which the popped state then overwrites.
            ShowMenu(false);
            ClearScreenModel();
            _scanModel = null;
            _curItem = null;
            _curRowPass = 0;
            _curColPass = 0;
            _currMenuX = 0;
            _currMenuY = 0;

            ScanStateItem item = _stateStack.Pop();
            _curGroupIndex = item.GroupIndex;
            _curItemIndex = item.ItemIndex;
            _scanState = item.State;
            _topScanAtom = item.TopScanAtom;

            switch (_scanState)
            {
                case ScanningState.GroupItems:
                    _curItemIndex = RESET_VAL;
                    break;
                case ScanningState.Groups:
                    _curGroupIndex = RESET_VAL;
                    break;
                case ScanningState.Item:
                    _curItemIndex = RESET_VAL;
                    _curGroupIndex = RESET_VAL;
                    break;
            }

            // With _scanModel now null, MoveScanNext does nothing until BuildScanModel runs again,
            // and the step timer restarts so the restored level gets a full interval.
            _scanPassStart = Environment.TickCount;
            _sw1Start = _sw2Start = RESET_VAL;
        }
        #endregion

        #region Menu
        /// <summary>
        /// Opening builds the entries, saves the state to restore, passes the entries and position
        /// to the helper and highlights the first entry. Closing restores the saved state and tells
        /// the helper to hide by passing a null list.
        /// </summary>
        private void ShowMenu(bool show)
        {
            if (show)
            {
                BuildMenu();
                _prevMenuScanState = _scanState;
                _scanState = ScanningState.Menu;
                _curMenuIdx = null;      // so that it moves next to index 0

                _scanningHelper?.ShowMenu(new List<ScanMenuItem>(_scanMenu), _currMenuX, _currMenuY);

                MoveMenuNext();  // start menu scanning
            }
            else
            {
                _curMenuIdx = null;
                _scanState = _prevMenuScanState;
                _scanningHelper?.ShowMenu(null, 0, 0);
            }
        }

        /// <summary>
        /// Cancel comes first for a drag target, then Up and/or Reset from the layout. With no
        /// parent level the layout adds nothing, and with exactly one parent level Both becomes Up.
        /// For example, a drag target with layout Both and a stack count of 3 gives Cancel, Up,
        /// Reset.
        /// </summary>
        private void BuildMenu()
        {
            if (_scanningHelper == null)
            {
                return;
            }

            int numItems = 0;
            if((_modelFlags & ScreenModelFlags.DragTarget) != 0)
            {
                numItems++;
            }

            ScanMenuLayout layout = _menuLayout;
            if (_stateStack.Count <= 1)
            {
                layout = ScanMenuLayout.None;
            }
            else if (_stateStack.Count <= 2 && layout == ScanMenuLayout.Both)
            {
                layout = ScanMenuLayout.Up;
            }

            if (layout == ScanMenuLayout.Both)
            {
                numItems += 2;
            }
            else if (layout != ScanMenuLayout.None)
            {
                numItems++;
            }

            // With no entries _scanMenu stays null, and MoveMenuNext then reports that no menu is
            // open.
            _scanMenu = null;
            if(numItems <= 0)
            {
                return;
            }

            _scanMenu = new ScanMenuItem[numItems];

            int idx = 0;
            if ((_modelFlags & ScreenModelFlags.DragTarget) != 0)
            {
                _scanMenu[idx++] = _scanningHelper.GetMenuItem(ScanAction.Cancel);                           
            }

            if (layout == ScanMenuLayout.Both || layout == ScanMenuLayout.Up)
            {
                _scanMenu[idx++] = _scanningHelper.GetMenuItem(ScanAction.Up);                
            }
            if (layout == ScanMenuLayout.Both || layout == ScanMenuLayout.Reset)
            {
                _scanMenu[idx] = _scanningHelper.GetMenuItem(ScanAction.Reset);   
            }              
        }

        /// <summary>
        /// Moves the highlight to the next entry, speaking it when audio cues are on. Stepping past
        /// the last entry closes the menu and returns false, so MoveScanNext goes on with the
        /// restored row or item scanning; two entries give entry 0, then entry 1, then close.
        /// </summary>
        private bool MoveMenuNext()
        {
            if (_scanState != ScanningState.Menu || _scanMenu == null)
                return false;

            // unhighlight old menu item
            if (_curMenuIdx.HasValue)
            {
                _scanningHelper?.HighlightMenuItem(_scanMenu[_curMenuIdx.Value], false, _highlightInfo.Style, _highlightInfo.Color, _zoom);
            }

            if (!_curMenuIdx.HasValue)
            {
                _curMenuIdx = 0;
            }
            else if (++_curMenuIdx >= _scanMenu.Length)
            {
                // reset to start and exit menu
                _curMenuIdx = null;
                ShowMenu(false);
                return false;
            }

            if (_speakCue)
            {
                SpeakMenuItem(_scanMenu[_curMenuIdx.Value]);
            }

            UpdateScreen();

            // highlight new menu item
            if (_curMenuIdx.HasValue)
            {
                _scanningHelper?.HighlightMenuItem(_scanMenu[_curMenuIdx.Value], true, _highlightInfo.Style, _highlightInfo.Color, _zoom);
            }

            return true;
        }

        private void _scanningHelper_OnScanAction(ScanAction action)
        {
            TakeMenuAction(action);
        }

        /// <summary>
        /// Cancel passes a cancel selection with no item to the base OnSelect rather than changing
        /// the scan state here.
        /// </summary>
        private void TakeMenuAction(ScanAction action)
        {
            switch(action)
            {
                case ScanAction.Up:
                    PopState();
                    break;
                case ScanAction.Reset:
                    Reset();
                    break;
                case ScanAction.Cancel:
                    base.OnSelect(OnSelectType.Cancel, null, 0, null);
                    break;
            }
        }

        /// <summary>
        /// A select press with no highlighted entry resets scanning. The menu position is cleared
        /// before acting, so the next menu is placed from the next highlighted item.
        /// </summary>
        private void SelectCurMenuItem()
        {
            if (!_curMenuIdx.HasValue || _scanMenu == null)
            {
                Reset();
                return;
            }

            _currMenuX = 0;
            _currMenuY = 0;
            ScanMenuItem action = _scanMenu[_curMenuIdx.Value];
            if (action != null)
            {
                TakeMenuAction(action.Action);
            }
        }
        #endregion

        #region Scan Model and Scanning State Functions

        /// <summary>
        /// Speaks an entry's text through the main window's sound manager; null entries are
        /// skipped.
        /// </summary>
        private void SpeakMenuItem(ScanMenuItem menuItem)
        {
            if (menuItem == null)
            {
                return;
            }

            _mainWindow.SoundManager.SpeakAudioCue(menuItem.SpeakingText);
        }

        /// <summary>
        /// Builds _scanModel from the screen model under the current root. Items are split into
        /// page blocks, each block is sorted by its scan pattern and grouped into rows, and all
        /// rows are copied into one array: blocks follow each other, and the column count is that
        /// of the widest row.
        /// </summary>
        private void BuildScanModel()
        {
            #region Initialze variables
            ScanPattern scanPattern = _initScanPattern;
            Atom topAtom = _topScanAtom;
            bool includeAllChildren = true;
            bool isTopLevelType = false;

            // No root means the main window, which marks the top level; a root with custom group
            // scanning is always scanned linearly.
            if (topAtom == null)
            {
                topAtom = _mainWindow;
                isTopLevelType = true;
                if (topAtom == null)
                {
                    return;
                }
            }
            else if (topAtom.GroupScanType == GroupScanType.Custom)
            {
                scanPattern = ScanPattern.Linear;
            }

            RebuildScreenModel(topAtom, includeAllChildren, _modelFlags);
            if (_screenModel.Count == 0)
            {
                return;
            }
            #endregion

            #region Compartamentalization of scan model
            bool multiPage = false;
            bool customScanInfo = false;
            var pageList = new List<PageScanItem>(10);

            Page curPage = null;

            // The first pass only detects whether the top-level model spans more than one page and
            // whether any page uses custom group scanning; items with no target atom count as page
            // null.
            if (isTopLevelType)
            {
                lock (_screenModelLock)
                {
                    foreach (IScreenModelItem sItem in _screenModel)
                    {

                        Page page = sItem.TargetAtom?.PageOf();
                        if (page != curPage)
                        {
                            if (curPage != null)
                            {
                                multiPage = true;
                            }
                            if (page?.GroupScanType == GroupScanType.Custom)
                            {
                                customScanInfo = true;
                            }
                            curPage = page;
                        }
                    }
                }
            }

            // Only then are pages split: a run of items on a custom page forms its own block, a
            // custom page met again after another page starts a new block, and all other pages
            // share one block.
            if (isTopLevelType && multiPage && customScanInfo)
            {
                PageScanItem customPageScanInfo = null;
                PageScanItem normalPageScanInfo = null;
                curPage = null;

                lock (_screenModelLock)
                {
                    foreach (IScreenModelItem sItem in _screenModel)
                    {
                        Page page = sItem.TargetAtom?.PageOf();
                        if (page != curPage)
                        {
                            if (page?.GroupScanType == GroupScanType.Custom)
                            {
                                customPageScanInfo = new PageScanItem(page, 0);
                                pageList.Add(customPageScanInfo);
                            }
                            else
                            {
                                if (normalPageScanInfo == null)
                                {
                                    normalPageScanInfo = new PageScanItem(page, 0);
                                    pageList.Add(normalPageScanInfo);
                                }
                                customPageScanInfo = normalPageScanInfo;
                            }
                            curPage = page;
                        }

                        if (customPageScanInfo != null)
                        {
                            if ((sItem.Flags & ScreenModelItemFlags.IsTarget) != 0)
                            {
                                customPageScanInfo.ContainsTargets = true;
                            }
                            customPageScanInfo.ScanItemList.Add(new ScanModelItem(-1, -1, sItem));
                        }
                    }
                }
            }
            else
            {
                // Otherwise all items form one block, tagged with the first item's page.
                curPage = _screenModel[0].TargetAtom.PageOf();

                pageList.Add(new PageScanItem(curPage, _screenModel.Count));

                PageScanItem scanItems = pageList[0];

                lock (_screenModelLock)
                {
                    foreach (IScreenModelItem sItem in _screenModel)
                    {
                        if ((sItem.Flags & ScreenModelItemFlags.IsTarget) != 0)
                        {
                            scanItems.ContainsTargets = true;
                        }

                        scanItems.ScanItemList.Add(new ScanModelItem(-1, -1, sItem));
                    }
                }
            }

            #endregion
            #region Scan model building

            int rows = 0;
            int cols = 0;

            foreach (PageScanItem psItem in pageList)
            {
                List<ScanModelItem> scanItemList = psItem.ScanItemList;

                // Some pages may have groups determining how they should be scanned
                if (psItem.ContainsTargets)
                {
                    // A block with targets uses the configured pattern; at top level a custom page
                    // without targets is linear. Below the top level the pattern chosen at the
                    // start is kept, which is linear for a custom root.
                    scanPattern = _initScanPattern;
                }
                else if (isTopLevelType)
                {
                    if (psItem.Page != null && psItem.Page.GroupScanType == GroupScanType.Custom)
                    {
                        scanPattern = ScanPattern.Linear;
                    }
                    else
                    {
                        scanPattern = _initScanPattern;
                    }
                }

                // Sort items in each page according to scan pattern
                switch (scanPattern)
                {
                    case ScanPattern.ColumnRow:
                        scanItemList.Sort(SortTLTR); // Sort by top to bottom, then left to right
                        break;
                    case ScanPattern.RowColumn:
                        scanItemList.Sort(SortTLBR); // Sort by left to right, then top to bottom
                        break;
                    case ScanPattern.Linear:
                        scanItemList.Sort(SortLinear);
                        break;
                }

                // Compute group index/row & column index for each scan item
                if (scanPattern == ScanPattern.Linear)
                {
                    // Each item becomes its own row with item index 0, so the scan steps one item
                    // at a time in sorted order.
                    int index = 0;
                    foreach (ScanModelItem item in scanItemList)
                    {
                        item.GroupIndex = index++;
                        item.ItemIndex = 0;
                    }
                }
                else
                {
                    // Grouping starts from the first sorted item, and FindWithinThreshold recurses
                    // until every item has a group.
                    FindWithinThreshold(scanItemList, scanItemList[0], 0, scanPattern == ScanPattern.ColumnRow);
                }

                // Count the number of rows and columns the entire scan model needs
                psItem.NumGroups = GetMaxGroups(scanItemList);

                // For example, a block whose rows hold 3, 5 and 2 items adds 3 rows and makes cols
                // at least 5.
                int maxItems = GetMaxGroupItems(scanItemList);
                rows += psItem.NumGroups;
                if (maxItems > cols)
                {
                    cols = maxItems;
                }
            }

            // Construct the 2 dimensional scan model.
            _scanModel = new IScreenModelItem[rows, cols];

            // Move the scan items into their positions in the scan model.
            int rowIndex = 0;
            foreach (PageScanItem psItem in pageList)
            {
                foreach (ScanModelItem item in psItem.ScanItemList)
                {
                    // Each block's rows are offset by the rows of the blocks before it; unused
                    // cells stay null and end their row.
                    _scanModel[rowIndex + item.GroupIndex, item.ItemIndex] = item.ScreenItem;
                }
                rowIndex += psItem.NumGroups;
            }
            #endregion
        }

        /// <summary>
        /// Finds the target screen ctrls/atoms.
        /// </summary>
        /// <param name="scanItemList">The scan item list.</param>
        /// <param name="item">The top item.</param>
        /// <param name="group">The group.</param>
        /// <param name="byCol">if set to <c>true</c> [by col].</param>
        private void FindWithinThreshold(List<ScanModelItem> scanItemList, ScanModelItem item, int group, bool byCol)
        {
            // Forms one group from an anchor, then recurses from the first item still ungrouped,
            // so every item must start at GroupIndex -1 and recursion depth equals the number of
            // groups. Rows are formed by vertical overlap; with byCol, columns are formed by
            // horizontal overlap.
            if (item == null || scanItemList == null)
            {
                return;
            }
            
            // Group the item
            item.GroupIndex = group;

            // Find all items within the target item's threshold
            Rectangle br = item.ScreenItem.BoundingBox;
            int pos, posRange;
            if (byCol)
            {
                pos = br.X;
                posRange = br.Width;
            }
            else
            {
                pos = br.Y;
                posRange = br.Height;
            }

            // For example, an anchor at Y 100 with height 40 gives the band 102..138; an item
            // joins if its box overlaps that band by a nonzero amount.
            int rangeStart = (int)(pos + posRange * _rangeStart);
            int rangeEnd = (int)(pos + posRange * _rangeEnd);

            foreach (ScanModelItem sItem in scanItemList)
            {
                // Only ungrouped items are tested, so members of earlier groups keep their group.
                if (sItem.GroupIndex == -1)
                {
                    // Verify if item is in this range
                    Rectangle screen = sItem.ScreenItem.BoundingBox;
                    Rectangle check = byCol
                        ? new Rectangle(rangeStart, screen.Y, rangeEnd - rangeStart, screen.Height)
                        : new Rectangle(screen.X, rangeStart, screen.Width, rangeEnd - rangeStart);
                    
                    if (!Rectangle.Intersect(screen, check).IsEmpty)
                    {
                        sItem.GroupIndex = group;
                    }
                }
            }

            // Check if there are any other items that are directly perpendicular from this item
            for (int i = 0; i < scanItemList.Count; i++)
            {
                // A member that starts at or past another member's far edge (below it, or to its
                // right when byCol) is sent back ungrouped, so items stacked within a tall
                // anchor's band end up in separate groups.
                ScanModelItem item1 = scanItemList[i];
                if (item1.GroupIndex == group)
                {
                    int sub = byCol
                        ? item1.ScreenItem.BoundingBox.X + item1.ScreenItem.BoundingBox.Width
                        : item1.ScreenItem.BoundingBox.Y + item1.ScreenItem.BoundingBox.Height;

                    for (int j = 0; j < scanItemList.Count; j++)
                    {
                        ScanModelItem item2 = scanItemList[j];
                        if (item2.GroupIndex == group && item2 != item1)
                        {
                            if ((byCol ? item2.ScreenItem.BoundingBox.X : item2.ScreenItem.BoundingBox.Y) >= sub)
                            {
                                scanItemList[j].GroupIndex = -1; // Not the same group
                            }
                        }
                    }
                }
            }

			for (int i = 0; i < scanItemList.Count; i++)
			{
				ScanModelItem item1 = scanItemList[i];
				if (item1.GroupIndex == group)
				{
					// A member whose box lies inside another member's box is also sent back to be
					// grouped later.
					Rectangle rect = item1.ScreenItem.BoundingBox;
					for (int j = 0; j < scanItemList.Count; j++)
					{
                        ScanModelItem item2 = scanItemList[j];
                        if (item2.GroupIndex == group && item2 != item1 && rect.Contains(item2.ScreenItem.BoundingBox))
						{
							item2.GroupIndex = -1; // Not the same group
						}
					}
				}
			}            

            // Sort the items in the group in a left to right/top to bottom order
            var newGroup = new List<ScanModelItem>();
            foreach (ScanModelItem sItem in scanItemList)
            {
                if (sItem.GroupIndex == group)
                {
                    newGroup.Add(sItem);
                }
            }
            if (newGroup.Count > 0)
            {
                // Members are ordered along the group by X (by Y when byCol) and numbered from 0,
                // giving the contiguous item indices the scan model relies on.
                newGroup.Sort((item1, item2) =>
                {
                    int pos1 = byCol ? item1.ScreenItem.BoundingBox.Y : item1.ScreenItem.BoundingBox.X;
                    int pos2 = byCol ? item2.ScreenItem.BoundingBox.Y : item2.ScreenItem.BoundingBox.X;
                    return pos1 - pos2;
                });

                for (int i = 0; i < newGroup.Count; i++)
                {
                    newGroup[i].ItemIndex = i;
                }
            }

            // If there is still an item left to be grouped, we run the function again and move into a new group
            foreach (ScanModelItem sItem in scanItemList)
            {
                // The first item still ungrouped anchors the next group.
                if (sItem.GroupIndex == -1)
                {
                    FindWithinThreshold(scanItemList, sItem, group + 1, byCol);
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the number of items in the provided group index.  If the provided index is not within the bounds, -1
        /// is returned.
        /// </summary>
        /// <param name="groupIndex">Index of the group.</param>
        /// <returns></returns>
        private int GetNumGroupItems(int groupIndex)
        {
            // Counts cells up to the first null, relying on rows filled from index 0. Returns -1
            // when there is no model or the row is out of range; loops over that count then do
            // nothing, and MoveScanNext's item branch stops on it.
            if (_scanModel == null)
            {
                return -1;
            }
            else if (groupIndex < 0 || groupIndex > _scanModel.GetUpperBound(0))
            {
                return -1;
            }

            int i;
            for (i = 0; i <= _scanModel.GetUpperBound(1); i++)
            {
                if (_scanModel[groupIndex, i] == null)
                {
                    return i;
                }
            }

            return i;
        }

        /// <summary>
        /// Gets the maximum groups using the given scan item list.
        /// </summary>
        /// <param name="scanItemList">The scan item list.</param>
        /// <returns>Max groups</returns>
        private int GetMaxGroups(List<ScanModelItem> scanItemList)
        {
            // Highest group index plus one: indices 0..2 give 3, and an empty list gives 0.
            int maxGroups = -1;
            foreach (ScanModelItem item in scanItemList)
            {
                if (item.GroupIndex > maxGroups)
                {
                    maxGroups = item.GroupIndex;
                }
            }
            return maxGroups + 1;
        }

        /// <summary>
        /// Gets the maximum group items using the given scan item list.
        /// </summary>
        /// <param name="scanItemList">The scan item list.</param>
        /// <returns>Max group items</returns>
        private int GetMaxGroupItems(List<ScanModelItem> scanItemList)
        {
            // Highest item index plus one, which is the longest group's length because item
            // indices within a group are contiguous from 0.
            int maxItems = -1;
            foreach (ScanModelItem item in scanItemList)
            {
                if (item.ItemIndex > maxItems)
                {
                    maxItems = item.ItemIndex;
                }
            }
            return maxItems + 1;
        }

        private int SortLinear(ScanModelItem item1, ScanModelItem item2)
        {
            // The algorithm for linear sort
            // - sort by orderid
            // - if no order, sort by position

            IScreenModelItem item = item1.ScreenItem,
                target = item2.ScreenItem;

            // Items with a ScanOrder come first in ascending order, and two with equal ScanOrder
            // compare equal; items without one (-1) follow, ordered top to bottom, then left to
            // right.
            if (item.TargetAtom.ScanOrder != RESET_VAL && target.TargetAtom.ScanOrder != RESET_VAL)
            {
                if (item.TargetAtom.ScanOrder > target.TargetAtom.ScanOrder)
                {
                    return 1;
                }
                else if (item.TargetAtom.ScanOrder < target.TargetAtom.ScanOrder)
                {
                    return -1;
                }
                return 0;
            }
            else if (item.TargetAtom.ScanOrder == RESET_VAL && target.TargetAtom.ScanOrder >= 0)
            {
                return 1;
            }
            else if (item.TargetAtom.ScanOrder >= 0 && target.TargetAtom.ScanOrder == RESET_VAL)
            {
                return -1;
            }

            int xPos1 = item.BoundingBox.X,
                yPos1 = item.BoundingBox.Y,
                xPos2 = target.BoundingBox.X,
                yPos2 = target.BoundingBox.Y;

            int diff = yPos1 - yPos2;
            if (diff != 0)
            {
                return diff;
            }
            else
            {
                return xPos1 - xPos2;
            }
        }

        /// <summary>
        /// Compare top-left-bottom-right (TLBR)
        /// </summary>
        /// <param name="sItem1">The first item.</param>
        /// <param name="sItem2">The second item.</param>
        /// <returns>Comparison result</returns>
        private int SortTLBR(ScanModelItem sItem1, ScanModelItem sItem2)
        {
            int xPos1 = sItem1.ScreenItem.BoundingBox.X,
                yPos1 = sItem1.ScreenItem.BoundingBox.Y,
                xPos2 = sItem2.ScreenItem.BoundingBox.X,
                yPos2 = sItem2.ScreenItem.BoundingBox.Y;

            // Orders by Y, then X, which gives reading order across rows; BuildScanModel uses it
            // for RowColumn.
            int diff = yPos1 - yPos2;
            if (diff != 0)
            {
                return diff;
            }
            else
            {
                return xPos1 - xPos2;
            }
        }

        /// <summary>
        /// Compare top-left-top-right (TLTR)
        /// </summary>
        /// <param name="sItem1">The first item.</param>
        /// <param name="sItem2">The second item.</param>
        /// <returns>Comparison result</returns>
        private int SortTLTR(ScanModelItem sItem1, ScanModelItem sItem2)
        {
            int xPos1 = sItem1.ScreenItem.BoundingBox.X,
                yPos1 = sItem1.ScreenItem.BoundingBox.Y,
                xPos2 = sItem2.ScreenItem.BoundingBox.X,
                yPos2 = sItem2.ScreenItem.BoundingBox.Y;

            // Orders by X, then Y, which runs down each column first; BuildScanModel uses it for
            // ColumnRow.
            int diff = xPos1 - xPos2;
            if (diff != 0)
            {
                return diff;
            }
            else
            {
                return yPos1 - yPos2;
            }
        }

        #endregion
    }
}
