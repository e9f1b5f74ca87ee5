using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.XPath;
using System.Resources;
using System.Threading;
using Common.NetStandard;
using ICSharpCode.SharpZipLib.Zip;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Themes;
using System.Xml.Serialization;

namespace PelteMex.Atom {
	public partial class MessageWindow: AtomOpen,
		IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput {

		public event TextChangeHandler TextChanged;
		public event AfterSysKeyboardHandler AfterSysKeyboard;
		public event SelectionChangedHandler SelectionChanged;
		public event CurrentPosChangedHandler CurrentPosChanged;

		// Only used for sizing - do not actually create panes this big
		public const int MAX_DROP_IMAGE_SIZE = 100;

		private readonly string _ourTextId = "{:vjust";
		private readonly string _currentVersion = "1.0";

		private readonly string ASK_TEXT_PROMPT = "Save Text as...";

		private const int SymbolButtonHeight = 60;	// image and spacing

		private const int _defaultPhraseRank = 50;

		private const int SlotBaseId = 1000;
		private const int SpellBaseId = 2000;

		private int _ScrollBarWidth = 45;  // IPC-8475: increased the width of the scrollbar for Xpress

		private TextContent _textContent;
		private TextLine _startLine;
		private TextLine _endLine;
		private Color _bkgColor;
		private TextPosition _currentPosition;
		private TextPosition _selectionStart;
		private TextPosition _selectionEnd;
		private TextPosition _highlightStartPosition;
		private TextPosition _afterHighlightPos;
		private SymButtonChunk _symbolChunk;
		public bool CanEndEditInPlace = true;	// used for canceling a text update from the remote window
        private readonly float _minFontSize = 5f;
        private readonly float _maxFontSize = 72f;

        private TextPosition _currentWordPos;
		private TextPosition _currentWordEnd;
		private TextFormatting _defaultTextFormat;
		private bool _isSelecting;
		public bool HasFocus {get; protected set;}		// used for displaying caret edit in the Msg Wnd
		protected bool _iIsDown;
		private string _filename;
		private HorizontalJust _hJust;
		private VerticalJust _vJust;
        // When we cut/paste text within the MW, save the markup text.  Because we use the same invidual clipboard
        // item for both text and markup, use our cached value unless the clipboard text changes
        private static string _clipboardMarkup;
        private static string _lastSystemClipboard;
        public int ContentXOffset { get; private set; }		// this is for RTL text
		private MWUndoStack _undoStack;
		private MsgWndResponse _responseType;
		private const int SymbolWindowDelay = 2000;
		private System.Timers.Timer _symbolWindowTimer;
		private SmartSym _symbolWindow;
		// we allow accents to be automatically applied after an accent key
		private AccentKey _accent;
		// was the MessageWindow modified since opening?
		private bool _isModified;
		// what string did we last search for?
		private string _searchString;
		// don't wrap the content? (multi-line text box)
		private bool _noWrap;
		public bool ForceHighlight { get; private set; }
		private List<TextHighlightRange> _highlights;
		/// <summary>
		/// A read only collection of TextHighlightRanges representing the
		/// set of text highlights.
		/// </summary>
		public IReadOnlyList<TextHighlightRange> Highlights { get { return _highlights?.AsReadOnly(); } }

		/// <summary>
        /// List containing the TextRanges that contain misspellings
        /// </summary>
		private List<TextRange> _misspellings;

		private DvScrollBar _ScrollV;
		private bool _noScrollBar;
        protected bool _editingInPlace;
		private bool AllowEndEditInPlace { set { CanEndEditInPlace = value; } }
		/// <summary>
        /// A read only collection of TextRanges representing the
        /// list of misspellings.
        /// </summary>
		public IReadOnlyList<TextRange> Misspellings { get { return _misspellings.AsReadOnly(); } }
		public bool DontAllowSymbols;
		private bool _globalSymbolateSetting;
		// used to avoid extra tWork, just caches flips around the above symbolate
		public KeyboardIntent KeyboardIntent { get; set; }
		/// <summary>
		/// Handle the care and feeding of symbolating message windows
		/// due to setting the "use symbols" option.
		/// </summary>
		private void HandleGlobalSymbolateSettingChange()
		{
			// since this only applies to windows set to defer symbolation, test for that setting.
			if (_messageWindowSymbolMode == SymbolMode.Defer && _textContent != null) {
				_textContent.AlwaysSymbolate = _globalSymbolateSetting;
				if (_globalSymbolateSetting) {
					DoSymbolateAll(false);
				}
				else {
					DoDesymbolateAll(false);
				}
			}
		}

		/// <summary>
        /// When the setting is changed, see if we need to symbolate or desymbolate
        /// </summary>
        public void Handle(UserSettingsChangedMessage message) {
			// Check for a change in the UseSymbols setting
			bool useSymbols;
			// we are only going to test for this changing on a MW and not the chat MW, this way
			// all MWs should symbolate with each other
			if (message.Changes.TryGetBoolean("MsgWndUseSymbols", true, out useSymbols))
			{
				_globalSymbolateSetting = useSymbols;
				HandleGlobalSymbolateSettingChange();
			}

			// If this is the view that has the focus, we caN respond to these setting
			// changes.
			if (_mainWindow.Focus != this)
			{
				return;
			}

			// Do we need to change the autocapitalize setting?
			bool autoCap;
			if (message.Changes.TryGetBoolean("MsgWndAutocapitalize", true, out autoCap))
			{
				Autocapitalize = autoCap;
			}

			// Do we need to change the autospace setting?
			bool autoSpace;
			if (message.Changes.TryGetBoolean("MsgWndAutospace", true, out autoSpace)) {
				Autospace = autoSpace;
			}

			// Clear after speech
			bool clearAfterSpeech;
			if (message.Changes.TryGetBoolean("MsgWndClearAfterSpeech", false, out clearAfterSpeech))
			{
				ClearAfterSpeech = clearAfterSpeech;
			}
            
			// Speak on entry
			bool speakOnEntry;
			if (message.Changes.TryGetBoolean("MsgWndSpeakOnEntry", true, out speakOnEntry))
			{
				SpeakOnEntry = speakOnEntry;
			}
		}

		public bool Symbolate {
			get {
				if (_messageWindowSymbolMode == SymbolMode.On) {
					return true;
				}
				if (_messageWindowSymbolMode == SymbolMode.Off) {
					return false;
				}
				// In Defer mode a value stored in the user settings wins over the cached
				// _globalSymbolateSetting.
				if (_messageWindowSymbolMode == SymbolMode.Defer) {
					if (LWDataManager.Settings.HasSetting("MsgWndUseSymbols")) {
						return LWDataManager.Settings.GetBoolean("MsgWndUseSymbols");
					}

					// if the user has never changed the message window symbolate setting, we just use the global version
					// in defaultsettings.xml
					return _globalSymbolateSetting;
				}
				// shouldn't ever get here
				return true;
			}
		}

		public SymbolMode SymbolMode {
			get {
				return _messageWindowSymbolMode;
			}
			set {
				// The mode is stored before Symbolate is read, because Symbolate is computed from
				// it.
				_messageWindowSymbolMode = value;
				// Atom.Symbolate cannot be a simple propety as above since _textContent.AlwaysSymbolate must be adjusted,
				//   but Atom.Symbolate is called early on during the initial text population
				if (_textContent != null) {
					_textContent.AlwaysSymbolate = Symbolate;
					if (Symbolate) {
						// re-symbolate the whole box
						SelectAll();
						SymbolateSelection();
					} else {
						SelectAll();
						DesymbolateSelection();
					}
				}
			}
		}

		public MessageWindowScrollMode ScrollMode {
			get { return _scrollMode; }
			set {
				if (_scrollMode != value) {
					_scrollMode = value;
                    // Page mode has no scrollbar. Switching back to line mode lets ResetScrollBar
                    // create one again when the lines overflow.
                    SetNoScrollBar(value == MessageWindowScrollMode.Page);
                    if (value == MessageWindowScrollMode.Page) {
						OrientLinesForPageMode();
					}
					Invalidate();
				}
			}
		}

		public MessageWindowSpellMode SpellMode {
			get {
				return _spellMode;
			}
			set {
				_spellMode = value;
				// The spelling highlights are refreshed straight away, so switching mode takes
				// effect without waiting for an edit.
				UpdateSpelling(MsgWndActionType.Refresh, null);	// refresh the spelling highlights
				Invalidate();
			}
		}
		/// <summary>
		/// How many lines did the last resized content return?
		/// </summary>
		public int NumberOfLines() {
			return _textContent.NumberOfLines();
		}

		private void OrientLinesForPageMode() {
			TextLine line;
			TextLine end;
			GoToNthPage(0, out line, out end);
			do {
				if ((CurrentPosition >= line.StartPositionOf()) && (CurrentPosition <= end.EndPositionOf())) {
					_startLine = line;
					_endLine = end;
					break;
				}
			} while (NextPage(ref line, ref end));
		}

		public MessageWindowEditMode EditMode {
			get { return _editMode; }
			set {
				_editMode = value;
				if (value == MessageWindowEditMode.PlayMode) {
					// also remove capability AcceptsFocus so there is no focus rectangle
					Capabilities &= ~Capability.Focusable;
				}
				else {
					// we need to add this so the user can cancel editing in place for a nested MW
					Capabilities |= Capability.AcceptChildren;
					Capabilities |= Capability.Focusable;
				}
				Invalidate();
			}
		}
		public bool SaveUserText {
			get;
			set;
		}
		public bool NoScrollBar {
			get { return _noScrollBar; }
		}
		public SmartSym SymbolWindow {
			get { return _symbolWindow; }
		}
		public bool ForceFocus {
			get;
			set;
		}

		/// <summary>
		/// When true, the MessageWindow will always prepend autospaces, this is rather than the AtomOpen behavior
		/// of simulating the MessageWindow's autospace behavior during punctuation and navigatiokn.
		/// This is needed for Touch, which has a Say button that speaks the text of the Chat window without navigating
		/// the caret to the end text position.
		/// </summary>
        public bool Autospace { get; set; }

		private int _symbolateSymHt = SymbolateProperties.DefaultSymbolateHeight;

		private SymbolMode _messageWindowSymbolMode;

		private MessageWindowScrollMode _scrollMode;

		private MessageWindowSpellMode _spellMode;

		private MessageWindowEditMode _editMode;

		private bool _capitalizeNext;
		private bool _contentResizeDirty;
		private MessageWindowSpellMode _saveSpellMode;
		private bool _disposed;
		private SymbolateLocation _symbolateLocation;
		private bool _symbolateSameWidth;
		private List<string> _symbolateWordList;
		private SymbolateWordType _symbolateWhat;

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Message Window"; }
		}

		public override ScriptEventType SupportedEventTypes
		{
			get
			{
				return base.SupportedEventTypes
					| ScriptEventType.Selected
					| ScriptEventType.RightSelected;
			}
		}

		public override ScriptEventType DefaultEventType
		{
			get { return ScriptEventType.Selected; }
		}

		/// <summary>
		/// Do the stuff we need to if our transform changes
		/// </summary>
		/// <param name="type"></param>
		public override void OnTransformChanged(AtomTransformType type)
		{
			base.OnTransformChanged(type);

			if ((type & AtomTransformType.Size) != 0)
			{
				// A size change only marks the content dirty; the relayout runs later through
				// ResizeContent(true) or the dirty flag.
				ResizeContent();
			}

			// Move the caret to the new location if we have focus
			if (_mainWindow.Focus == this)
			{
				_mainWindow.SetCaretRect(this, GetCursorRect());
			}
		}

        /// <summary>
        /// If true, don't allow keyboard/mouse input into this message window
        /// </summary>
        public virtual bool IsPassword { get { return _isPassword; } set { _isPassword = value; } }

        /// <summary>
        /// Will convert user text in a play mode MessageWindow to MarkedUpString on SceneStart and then back to user text on SceneEnd
        /// </summary>
        public bool SaveInPlayMode { get { return _saveInPlayMode; } set { _saveInPlayMode = value; } }

		/// <summary>
		/// the name we use to store the MessageWindow in persistent memory
		/// </summary>
		public string PersistenceVariableName {
			get {
				string theName = Name;
				// A window named "Notes" is stored as "NotesContent". An unnamed one is stored as
				// "msgWndContent".
				if (String.IsNullOrEmpty(theName)) {
					theName = "msgWnd";
				}
				return theName + "Content";
			}
		}
        private bool _saveInPlayMode;
        private bool _isPassword;
		// we used to suspend turning off symbol options while user pasted in text (oughta be ok now?)
		private bool _suspendAuto;
		public event EventHandler<SymbolWindowEventArgs> ShowSymbolWindow;
		public event EventHandler<SymbolWindowEventArgs> HideSymbolWindow;

		public Color BkgColor {
			get	{ return _bkgColor; }
			set	{ _bkgColor = value; }
		}

		#region APPLY TO CONTENT & CHILDREN
		protected override void OnUpdateLayout() {
			ResizeContent();
			base.OnUpdateLayout();
		}
		#endregion

		#region Properties

		/// <summary>
		/// When true, we want the Chat MessageWindow, when false, events from this
		/// outer MW should not change the user preferences for the Chat MW.
		/// </summary> 
		internal bool InChatMode {
			get;
			set;
		}
		private string ChatSavedContent {
			get;
			set;
		}
		private int ChatParaIndex {
			get;
			set;
		}
		private int ChatParaOffset {
			get;
			set;
		}

		public bool AutoExpandAbbrs { get; set; }
		public bool ClearAfterSpeech { get; set; }
		public bool SpeakOnEntry { get; set; }
		public bool StripSpeech {
			get { return _textContent.StripSpeech; }
			set { _textContent.StripSpeech = value; }
		}

		// would be better done in the LWDataManager, but callable by msg wnds in same app
		// access outside trees
		protected virtual bool Autoprocessing {
			// Automatic processing is off while it is suspended, while there is no main window, or
			// while a system dialog is open.
			get { return !_suspendAuto && _mainWindow != null && !_mainWindow.InSystemDialog(); }
		}


		/// <summary>
		/// a MessageWindow will not speak it's content if this property is set equal to true.  We use it to have the Chat window not speak end content and
		/// the Word Processor to not speak its content on exit.
		/// </summary>
		public bool SuppressSpeech {
			get;
			set;
		}
		public string RichTextEditorMarkedUpText {
			get {
				return GetText(GetTextType.DocumentMarkup,true,true,true);
			}
			set {
				Clear();
				InsertText(value);
			}
		}

		/// <summary>
		/// Custom selectable to turn on and off the property.IsSelectable property
		/// </summary>
		public override bool Selectable
		{
			get { return HasCapability(Capability.Selectable); }
			set
			{
				if (value)
				{
					AddCapabilities(Capability.Selectable);
				}
				else
				{
					RemoveCapabilities(Capability.Selectable);
				}

				NotifyScanChange();
			}
		}

		public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			// Rich text editing of the content is offered only in the two design modes.
			if (_editMode == MessageWindowEditMode.DesignMode || _editMode == MessageWindowEditMode.PlayAndDesignMode)
			{
				yield return new AtomPropertyDef("RichTextEditorMarkedUpText", AtomPropertyType.RichText);
			}
			yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
			yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
			yield return new AtomPropertyDef("TextBackgroundColor", AtomPropertyType.FontBackgroundColor);

            yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
            yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
            yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
			yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
			yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
            yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);
            yield return new AtomPropertyDef("Selectable", AtomPropertyType.Selectable);

			yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
			yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
			yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);

            if (LWDataManager.IsPowerUser) {
                yield return new AtomPropertyDef(XmlNode_Scannable, AtomPropertyType.Scannable);
                yield return new AtomPropertyDef("RowColAudioCue", AtomPropertyType.Generic);
            }

			yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
			yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
			yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("ResponseType", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("HorzJust", AtomPropertyType.HorizontalJust);
			yield return new AtomPropertyDef("VertJust", AtomPropertyType.VerticalJust);
			yield return new AtomPropertyDef("SymbolMode", AtomPropertyType.SymbolateMode);
			yield return new AtomPropertyDef("ScrollMode", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("EditMode", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("SaveInPlayMode", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("SymbolateProps", AtomPropertyType.Symbolate);
			yield return new AtomPropertyDef(XmlNode_ClientMargin, AtomPropertyType.ClientMargin);
            
            // KeyboardIntent is listed for power users and test builds. Line leading is listed for
            // power users only.
            if (LWDataManager.IsPowerUser) {
                yield return new AtomPropertyDef("PropertyLineLeading", AtomPropertyType.LineLeading);
                yield return new AtomPropertyDef("KeyboardIntent", AtomPropertyType.Generic);
            }
            else if (LWDataManager.IsTestBuild) {
                yield return new AtomPropertyDef("KeyboardIntent", AtomPropertyType.Generic);
            }
            // add horizontal/veritical alignment
            yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
			yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);

		}

		/// <summary>
		/// The base copy is skipped entirely when the source is not a MessageWindow. The fields
		/// below are copied directly, so none of the property setters run. That means no
		/// re-symbolating, spelling refresh or invalidation happens during the copy.
		/// </summary>
		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy) {
			MessageWindow source = sourceAtom as MessageWindow;
			if (source == null) {
				return;
			}
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			BkgColor = source.BkgColor;
			_noScrollBar = source.NoScrollBar;
			_responseType = source._responseType;
			_noWrap = source._noWrap;
			_messageWindowSymbolMode = source._messageWindowSymbolMode;
			_globalSymbolateSetting = source._globalSymbolateSetting;
			_scrollMode = source.ScrollMode;
			_symbolateLocation = source.SymbolateLoc;
			_symbolateSameWidth = source.SymbolateAllSameWidth;
			_symbolateSymHt = source.SymbolateHgt;
			_symbolateWhat = source.SymbolateWhat;
			// The word list goes through CopySymbolateWords instead of sharing the source's list
			// reference.
			_symbolateWordList = SymbolateProperties.CopySymbolateWords(source.SymbolateWords);
			_editMode = source.EditMode;
			_spellMode = source._spellMode;
			KeyboardIntent = source.KeyboardIntent;
			_hJust = source._hJust;
			_vJust = source._vJust;
			DontAllowSymbols = source.DontAllowSymbols;
			// The state is copied last, after all modes and settings are in place.
			SetStateForCopy(source.GetState());
		}
		#endregion

		#region Text Accessors & Setters

		/// <summary>
		/// Primary way to get text in MessageWindow. 
		/// Used when speaking or when code manually asks for Text property.
		/// </summary>
		/// <param name="type">Text formatting style. Currently only GetTextType.UnstyledText works.</param>
		/// <param name="includeFormatting">Whether or not to render formatting tags such as &lt;b&gt;</param>
		/// <param name="includeCode">Determines whether or not to include code in the actions</param>
		/// <param name="includeSpeech">Determines whether or not to include markup code in the output</param>
		/// <returns>String of text currently displayed on screen</returns>
		public string GetSelectedText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech) {
			TextPosition start;
			TextPosition end;
			GetOrderedSelection(out start, out end);
			// When there is no selection start, the result is null rather than an empty string.
			if (start == null) {
				return null;
			}
			return _textContent.GetText(start,end,type, includeFormatting, includeCode, includeSpeech);
		}

		public string GetText(TextPosition pos1, TextPosition pos2, GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech) {
			if (_textContent == null) {
				return null;
			}
			return _textContent.GetText(pos1,pos2,type, includeFormatting, includeCode, includeSpeech);
		}

		public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech) {
			return GetText(null, null, type, includeFormatting, includeCode, includeSpeech);
		}

		/// <summary>
		/// Primary method used to set text in a MessageWindow.
		/// </summary>
		/// <param name="text">String of text to be displayed. May include formatting tags.</param>
		public override void SetText(string text, bool isUserText, SymbolateType symbolateType) {
			// Speech is suppressed only while inserting. Afterwards SuppressSpeech is always
			// false, even if it was true before the call.
			Clear();
			SuppressSpeech = true;
			InsertText(text, isUserText, symbolateType);
			SuppressSpeech = false;
		}

		public override string PropertySpeakText
		{
			get { return _textContent.GetSpeakingText(null, null); }
		}

		public override Color PropertyTextColor
		{
			get { return TextColor; }
			set { TextColor = value; }
		}

		public override Color PropertyTextBackgroundColor
		{
			get { return TextBackgroundColor; }
			set { TextBackgroundColor = value; }
		}

		public override FontDescr PropertyFont
		{
			get { return Font; }
			set { Font = value; }
		}

		public override HorizontalJust PropertyHorzJust
		{
			get { return HorzJust; }
			set { HorzJust = value; }
        }

        public override VerticalJust PropertyVertJust
		{
			get { return VertJust; }
			set { VertJust = value; }
		}

		/// <summary>
		/// Return "message window" by default
		/// </summary>
		public override string AudioCue
		{
			get
			{
				// Both null and empty cues fall back to "message window".
				if (_audioCue == null || _audioCue.Length == 0)
				{
					return "message window";
				}
				return base.AudioCue;
			}
			set { base.AudioCue = value; }
		}

		public override ThemeClassType ClassType
		{
			get { return ThemeClassType.Edit; }
		}

		public Color Color {
			get {
				return _textContent.Color;
			}
			set {
				if (HasSelection()) {
					TextPosition start;
					TextPosition end;
					GetOrderedSelection(out start, out end);
					// With a selection, the new colour is applied on top of the formatting found
					// at the selection start. Without one, the formatting at the start of the
					// content is used for all the text.
					TextFormatting tf = new TextFormatting((_textContent.TextFormatAt(start)));
					tf.TheColor = value;
					SetTextFormat(tf);
					return;
				} else {
					TextFormatting tf = new TextFormatting((_textContent.TextFormatAt(_textContent.StartPositionOf())));
					tf.TheColor = value;
					SetAllTextFormat(tf);
				}
				Invalidate();
			}
		}
		public override FontDescr Font {
			get {
				return GetTextFormattingStyle().FontDescr;
			}
			set {
				SetDefaultTFFont(value);
			}
		}

		public override Color TextColor {
			get {
				return GetTextFormattingStyle().TheColor;
			}
			set {
				SetDefaultTFTextColor(value);
			}
		}

		public override Color TextBackgroundColor
		{
			get { return GetTextFormattingStyle().BackgroundColor; }
			set { SetDefaultTFTextBkgColor(value); }
		}

		public HorizontalJust HorzJust {
			get { return _textContent.HorzJust; }
			set {
				_hJust = value;
				_textContent.HorzJust =  value; 
				Invalidate();
			}
		}

		public VerticalJust VertJust {
			get { return _textContent.VJust; }
			set {
				_vJust = value;
				_textContent.VJust = value;
				Invalidate();
			}
		}

		#endregion

		#region Scrolling control

		public TextContent TextContent {
			get {
				return _textContent;
			}
			set {
				if (_textContent != null) {
					// The previous content is disposed, so this window owns whatever content it is
					// given. Callers must not use the old object afterwards.
					_textContent.Dispose();
				}
				_textContent = value;	// don't copy - shallow copy only
			}
		}

		public TextLine StartLine {
			get { return _startLine; }
		}
		public TextLine EndLine {
			get { return _endLine; }
		}

		public TextPosition CurrentPosition {
			get { return _currentPosition; }
			set {
				// Every assignment through this property moves the caret rectangle and raises
				// CurrentPosChanged.
				_currentPosition = value;
				_mainWindow.SetCaretRect(this, GetCursorRect());
				if (CurrentPosChanged != null) {
					CurrentPosChanged(this, _currentPosition);
				}
			}
		}

		#endregion

		#region Set & Clear

		private void InitValues()
		{
			// This overrides the field initializer: 17 by default and 45 for Xpress. The value
			// must be set before the first ResizeScrollBar.
			_ScrollBarWidth = 17; // default (Enlight)
			if (AppMngr != null && AppMngr.Product == ProductType.Xpress)
			{
				_ScrollBarWidth = 45;
			}
			BkgColor = Color.White;
			_responseType = MsgWndResponse.MoveCursor;
			_accent = AccentKey.None;
			_isModified = false;
			_searchString = null;
            ContentXOffset = 0;
			_noWrap = false;
			_capitalizeNext = true;
			ClearNext = false;
			InChatMode = false;
			ChatSavedContent = null;
			SuppressSpeech = false;
			_isSelecting = false;
			_suspendAuto = false;
			_isPassword = false;
			_misspellings = new List<TextRange>();
			DontAllowSymbols = false;
			_messageWindowSymbolMode = SymbolMode.Defer;
            KeyboardIntent = KeyboardIntent.None;
			_globalSymbolateSetting = AppMngr.SettingsCache.MsgWndUseSymbols;

			// set up capabilities
			Capability caps =
				Capability.Selectable |
				Capability.Editable |
				Capability.Modifiable |
				Capability.Movable |
				Capability.Saveable |
				Capability.EditInPlace |
				Capability.Focusable |
				Capability.Sizable;
			if (_editMode == MessageWindowEditMode.DesignMode || _editMode == MessageWindowEditMode.PlayAndDesignMode) {
				caps |= Capability.AcceptChildren;  // used so you can stop editing a nested message window
			}
			Capabilities = caps;
			// This registers the window for UserSettingsChangedMessage, which Handle receives.
			LWDataManager.Settings.AddSettingsChangeTracker(this);
		}

		public MessageWindow(MainWindow mainWindow) : base(mainWindow) {
			InitValues();
			InitializeTextContent();
            _undoStack = new MWUndoStack(this);
		}

		public MessageWindow(MainWindow mainWindow, XPathNavigator node, bool bDisplay) : base(mainWindow) {
			InitValues();
			_undoStack = new MWUndoStack(this);
			Load(node, bDisplay);
			// Load may already have created the content. A fresh one is made only when it did not.
			if (_textContent == null) {
				InitializeTextContent();
			}
            // Code is hidden after loading whether or not the content came from the file.
            _textContent.ShowCode = false;
        }
		#endregion

		#region Display

		public void ResizeContent(bool bForce) {
			// The parameterless overload only marks the content dirty. The relayout happens on the
			// next call here with the flag set, or at once when bForce is true.
			if (!_contentResizeDirty && !bForce) {
				return;
			}
			if (_textContent != null) {
				ClearSelection();
				// The caret is parked in the content as a named marker before the relayout and
				// read back afterwards. This lets it follow the same text, rather than keeping the
				// old TextPosition across the Resize call. Only the caret is carried this way,
				// which is why the selection is cleared first.
				_textContent.EmbedPositionMarker(_currentPosition, "ResizeCurPosition");		// would be better to look up beforehand!

				_textContent.Resize(ContentWidth(), ContentHeight());

				// This assigns the field directly, so CurrentPosChanged is not raised and the
				// caret rectangle is not updated here.
				_currentPosition = _textContent.ExtractPositionMarker("ResizeCurPosition");		// Error - If positions mode...
				_startLine = MakePositionVisible(null, _currentPosition);
				ResizeScrollBar();
				ResetStartLine(_startLine);
			}
			_contentResizeDirty = false;
		}

		private void ResizeContent() {
			_contentResizeDirty = true;
		}

		private TextLine MakePositionVisible(TextLine curStart, TextPosition pos) {
			if (ScrollMode == MessageWindowScrollMode.Line) {
				return _textContent.MakePositionVisible(curStart,pos);
			}
			// go to page that contains pos
			if (pos >= _startLine.StartPositionOf() && pos <= _endLine.EndPositionOf()) {
				return _startLine;
			}
			TextLine start;
            TextLine end;
			if (!GoToNthPage(0, out start, out end)) {
				return null;
			}
			do {
				if (pos >= start.StartPositionOf() && pos <= end.EndPositionOf()) {
					return start;
				}
			} while (NextPage(ref start, ref end));
			// we should never get here!
			return null;
		}

		/// <summary>
		/// The page index n is zero-based. With n = 0 the first page is returned immediately. With
		/// three pages and n = 2, the loop steps twice and returns the third page. With two pages
		/// and n = 2, the second step leaves startLine null and the method returns false. It also
		/// returns false for empty content or a negative n.
		/// </summary>
		private bool GoToNthPage(int n, out TextLine startLine, out TextLine endLine) {
			startLine = _textContent.GetFirstLine();
			endLine = _textContent.GetLastVisibleLine(startLine, false);
			while (startLine != null) {
				if (n-- == 0) {
					return true;
				}
				NextPage(ref startLine, ref endLine);
			}
			return false;
		}

		/// <summary>
		/// Advances startLine and endLine to contain the next page.
		/// </summary>
		/// <returns>Returns true if advanced to new page, false if already on last one.</returns>
		private bool NextPage(ref TextLine startLine, ref TextLine endLine) {
			// The next page starts on the line after the current endLine. On the last page this
			// returns false with startLine already set to null and endLine unchanged. Callers
			// passing the live fields must check for the last page first, as PageDown does.
			startLine = _textContent.NextLine(endLine);
			if (startLine == null) {
				return false;
			}
			endLine = _textContent.GetLastVisibleLine(startLine, false);
			return true;
		}

		private bool PreviousPage(ref TextLine startLine, ref TextLine endLine) {
			// This works backwards: the page ends on the line before startLine and begins at the
			// first line that still fits above it. Its boundaries need not match the ones NextPage
			// would produce going forward. On the first page it returns false with endLine set to
			// null.
			endLine = _textContent.PrevLine(startLine);
			if (endLine == null) {
				return false;
			}
			startLine = _textContent.GetFirstVisibleLine(endLine);
			return true;
		}

		public void SetNoScrollBar(bool noScrollBar) {
			if (noScrollBar == _noScrollBar) {
				return;
			}
			if (noScrollBar && _ScrollV != null) {
				RemoveChild(_ScrollV);
				_ScrollV.Dispose();
				_ScrollV = null;
			}
			_noScrollBar = noScrollBar;
			ResizeContent();
		}

		public void PageUp() {
			// This guard keeps PreviousPage from leaving _endLine null at the top of the content.
			if (_startLine == _textContent.GetFirstLine()) {
				return;
			}
			float x;
			float y;
			// The caret's screen point is taken relative to the old top line. After the page
			// changes, it is mapped back through the new top line, so the caret keeps the same
			// spot in the window.
			_textContent.PositionToXY(_startLine,CurrentPosition, out x, out y);
			if (ScrollMode == MessageWindowScrollMode.Page) {
				PreviousPage(ref _startLine, ref _endLine);
			}
			else {
				if (_startLine != _endLine) {
					_endLine = _textContent.NextLine(_startLine);
					if (_endLine == null) {
						_endLine = _startLine;
					}
				}
				PreviousPage(ref _startLine, ref _endLine);
			}

			ContentChunk chunk;
			float dx;
			float dy;
			TextPosition pos = _textContent.XYToPosition(_startLine, x, y, true, out chunk, out dx, out dy);
			SafeMoveTo(true, pos);
			ResetScrollBar();
			Invalidate();
		}

		public void PageDown() {
			// This guard also keeps NextPage from running off the end and leaving _startLine null.
			if (_endLine == _textContent.GetLastLine()) {
				return;
			}
			float x;
			float y;
			// The caret point is measured before the lines move, for the same reason as in PageUp.
			_textContent.PositionToXY(_startLine, CurrentPosition, out x, out y);
			if (ScrollMode == MessageWindowScrollMode.Page) {
				NextPage(ref _startLine, ref _endLine);
			}
			else {
				if (_startLine != _endLine) {
					_startLine = _textContent.PrevLine(_endLine);
					if (_startLine == null) {
						_startLine = _endLine;
					}
				}
				NextPage(ref _startLine, ref _endLine);
			}
			ContentChunk chunk;
			float dx;
			float dy;
			TextPosition pos = _textContent.XYToPosition(_startLine, x, y, true, out chunk, out dx, out dy);
			SafeMoveTo(true, pos);
			ResetScrollBar();
			Invalidate();
		}

		/// <summary>
		/// The page index n is zero-based. The call is ignored in line mode or when n is past the
		/// last page. No scrollbar is reset because page mode has none.
		/// </summary>
		public void GoToPage(int n) {
			if (ScrollMode == MessageWindowScrollMode.Line) {
				return;
			}
            TextLine start;
            TextLine end;
			if (!GoToNthPage(n, out start, out end)) {
				return;
			}
			float x;
			float y;
			// The caret point is measured against the page being left, before the new lines are
			// assigned.
			_textContent.PositionToXY(_startLine, CurrentPosition, out x, out y);
			_startLine = start;
			_endLine = end;
			ContentChunk chunk;
			float dx;
			float dy;
			TextPosition pos = _textContent.XYToPosition(_startLine, x, y, true, out chunk, out dx, out dy);
			SafeMoveTo(true, pos);
			Invalidate();
		}

		/// <summary>
		/// The result is zero-based. It is -1 in line mode, for empty content, or when the caret
		/// lies on no page.
		/// </summary>
		public int CurrentPageNumber() {
			if (ScrollMode == MessageWindowScrollMode.Line) {
				return -1;
			}
            TextLine start;
            TextLine end;
			if (!GoToNthPage(0, out start, out end)) {
				return -1;
			}
			int n = 0;
			do {
				if (CurrentPosition >= start.StartPositionOf() && CurrentPosition <= end.EndPositionOf()) {
					return n;
				}
				n++;
			} while (NextPage(ref start, ref end));
			return -1;
		}

		/// <summary>
		/// The result is -1 in line mode or for empty content, and otherwise at least 1.
		/// </summary>
		public int NumPages() {
			if (ScrollMode == MessageWindowScrollMode.Line) {
				return -1;
			}
			TextLine start;
            TextLine end;
			if (!GoToNthPage(0, out start, out end)) {
				return -1;
			}
			int n = 1;
			while (NextPage(ref start, ref end)) {
				n++;
			}
			return n;
		}

		private void ResetStartLine(TextLine line) {
			_startLine = line;
			_endLine = _textContent.GetLastVisibleLine(line,false);
			ResetScrollBar();
		}

		private void ResetScrollBar() {
			// This covers page mode and any window that has dropped its scrollbar. SetNoScrollBar
			// disposes the scrollbar child when it is turned off.
			if (_noScrollBar) {
				return;
			}
			// When every line fits, the scrollbar is hidden but kept as a child, so it can be
			// shown again without being recreated.
			if (_textContent.GetFirstLine() == _startLine && _textContent.GetLastLine() == _endLine) {
				if (_ScrollV != null) {
					_ScrollV.Visible = false;
				}
			} else {
				if (_ScrollV == null) {
					InitScrollBar();
				}
				int lineNumber;
				int pageHght;
				int totalHght;
				_textContent.GetLineInfo(_startLine,_endLine, out lineNumber, out pageHght, out totalHght);
				// The scrollbar value is a line index that _ScrollV_ValueChanged turns back into a
				// line through NthGlobalLine. With 30 lines, 10 visible and the top line at 5,
				// this sets value 5, range 0..29, step 1 and page size 10.
				_ScrollV.Set(lineNumber,0,totalHght - 1,1,pageHght,false);
				_ScrollV.Visible = true;
			}
		}

		private void InitScrollBar() {
			_ScrollV = new DvScrollBar(_mainWindow, DvScrollBar.ScrollStyle.Vertical);
			_ScrollV.Capabilities = Capability.Selectable;
			AddChild(_ScrollV);
			_ScrollV.ValueChanged += new EventHandler(_ScrollV_ValueChanged);
			ResizeScrollBar();
		}

		private void ResizeScrollBar() {
			if (_ScrollV != null) {
				int contentWidth = ContentWidth();
				// The scrollbar sits just to the right of the content area. With a content width
				// of 300 and a bar width of 45, it spans x 300 to 345 at full content height.
				_ScrollV.BoundingBox = new Rectangle(contentWidth, 0, _ScrollBarWidth, ContentHeight());
			}
		}

		private void _ScrollV_ValueChanged(object sender, EventArgs e) {
			// The scroll value is a global line index.
			ScrollToLine(_textContent.NthGlobalLine(_ScrollV.Value));
		}

		/// <summary>
		/// A null line, such as a scroll value past the last line, leaves the view unchanged.
		/// </summary>
		private void ScrollToLine(TextLine newStart) {
			if (newStart == null) {
				return;
			}
			float x;
			float y;
			_textContent.PositionToXY(_startLine, CurrentPosition, out x, out y);
			_startLine = newStart;
			_endLine = _textContent.GetLastVisibleLine(_startLine,false);
			ContentChunk chunk;
			float dx;
			float dy;
			TextPosition pos = _textContent.XYToPosition(_startLine, x, y, true, out chunk, out dx, out dy);
			// If the old caret point falls on no text in the new view, the caret goes to the start
			// of the new top line.
			if (pos == null) {
				pos = _startLine.StartPositionOf();
			}
			SafeMoveTo(true, pos);
			ResetScrollBar();
			Invalidate();
		}
		#endregion

		public string Filename {
			get { return _filename; }
			set { _filename = value; }
		}

		public MsgWndResponse ResponseType {
			get { return _responseType; }
			set { _responseType = value; }
		}

		public bool IsModified {
			get { return _isModified; }
		}

		#region Selection Control
		public bool IsSelecting {
			get { return _isSelecting; }
			set { _isSelecting = value; }
		}

		public bool GetTextProperties(out TextProperties textProperties) {
			if (HasSelection()) {
				return GetSelectedTextProperties(out textProperties);
			}
			TextPosition start, end;
			// With no selection, the properties come from the range GetOrderedSelection returns
			// when its last argument is true.
			GetOrderedSelection(out start, out end, true);
			return _textContent.GetTextProperties(start, end, out textProperties);
		}

		public bool GetSelectedTextProperties(out TextProperties textProperties) {
			if (!HasSelection()) {
				textProperties = new TextProperties();
				return false;
			}
			TextPosition start, end;
			GetOrderedSelection(out start, out end);
			return _textContent.GetTextProperties(start, end, out textProperties);
		}

		#endregion
		#region Autospacing & Autocapitalizing

		public bool Autocapitalize {
			get;
			set;
		}

		#endregion

		public override void BeforeDelete() {
			// Focus is released before deletion so the main window does not keep pointing at a
			// deleted atom.
			if (_mainWindow.Focus == this) {
                _mainWindow.Focus = null;
            }
			base.BeforeDelete();
		}
        #region Clipboard Stuff

        public bool ClearNext {
			get;
			set;
		}
		#endregion
	}
}
