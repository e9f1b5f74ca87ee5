using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Atom
{
	/// <summary>
	/// None is zero and means no command.
	/// </summary>
	public enum AtomCommandType
	{
		None,
		Rectangle,
		Content,
	}

	public enum AccentKey
	{
		None,
		Acute,
		Grave,
		Cedilla,
		Umlaut,
		Tilde,
		Circumflex,
	}

	/// <summary>
	/// MAX_APP_MODE equals None (4) and counts the real modes Use to Swap; put new modes before
	/// None and update it.
	/// </summary>
	public enum ApplicationMode
	{
		Use,
		Design,
		Modify,
		Swap,
		None,
		MAX_APP_MODE = 4,
		Normal = Use,
		Execution = Use,
		Run = Use,
		RunTimeMode = Use,
		Play = Use,
		Playback = Use,
		Speak = Use,
		Editing = Design,
		// The open-page manager's name for the mode whose pages stay open, unsaved, each with its
		// undo history: the designer's
		Player = Design,
		Edit = Design,
		DesignMode = Design,
		RubiconEditing = Design,
		RubiconHotspot = Modify,
		Reconfigure = Modify,
		FAILSAFE = None,
	}

	/// <summary>
	/// _Max counts the image states and can size arrays indexed by this type; keep it last.
	/// </summary>
	public enum AtomImageType
	{
		Normal,
		Pressed,
		Hot,
		_Max,
		Hover = Hot,
	}

	/// <summary>
	/// DesignOnly is zero, so an unset option shows only in design mode.
	/// </summary>
	public enum AtomOptionVisibility
	{
		DesignOnly,
		Always,
		Never,
	}

	/// <summary>
	/// FreeForm is zero, so unset containers get no automatic layout.
	/// </summary>
	public enum AtomLayoutType
	{
		FreeForm,
		Fill,
		AutoCenter,
		AutoGrid,
		AutoCircular,
		Grid,
		Sequencer
	}

	public enum AtomArrangeType
	{
		Row,
		Column
	}

	public enum AtomImageWrap
	{
		Actual,
		Stretch,
		Tile,
		Center,
		NoWrap = Actual,
	}

	public enum AtomScrollType
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	public enum AtomScrollVisibility
	{
		Off,
		On,
		Auto
	}

	public enum AtomSwipeStyle
	{
		None,
		Free,
		Page
	}

	/// <summary>
	/// Scan is zero and therefore the default for targets.
	/// </summary>
	public enum AtomTargetScanType
	{
		Scan,
		ScanAndPosition,
		Disable
	}

	/// <summary>
	/// Decides how a drop into an occupied grid cell is resolved.
	/// </summary>
	public enum AtomGridInsertType
	{
		ShiftRight,
		ShiftDown,
		Replace,
		EmptyOnly,
		Swap
	}

	/// <summary>
	/// Center limits cell margin to the GridMargin property.
	/// </summary>
	public enum AtomGridSnapType
	{
		Fill,
		Center
	}

	/// <summary>
	/// Which dimensions a label may grow in to fit its text.
	/// </summary>
	public enum AutogrowLabel
	{
		None,
		Width,
		Height,
		Both,
	}

	public enum CursorMove
	{
		Left,
		Right,
		Up,
		Down,
		Home,
		End,
		WordForward,
		WordBack,
		SentenceForward,
		SentenceBack,
		ParagraphForward,
		ParagraphBack,
		DocumentBegin,
		DocumentEnd,
		ParagraphBegin,
		ParagraphEnd,
		SelectionStart,
		SelectionEnd,
		PageUp,
		PageDown
	}

	public enum EditInPlaceCmd
	{
		Start,
		Cancel,
		Finish,
		Begin = Start
	}

	/// <summary>
	/// Numeric values index per-event object slots; MAX_OBJECT_TYPE is the count, so keep it last.
	/// </summary>
	public enum EventObjectType
	{
		ThisObject = 0,
		DragObject = 1,
		TargetObject = 2,
		IsMouse = 3,
		IsHighlight = 4,
		ActivityName = 5,
		MAX_OBJECT_TYPE = 6,
		This = ThisObject
	}

	/// <summary>
	/// No zero member exists; an empty transform is simply 0.
	/// </summary>
	[Flags]
	public enum AtomTransformType
	{
		Position	= 1<<0,
		Size		= 1<<1,
		Scale		= 1<<2,
		Scroll		= 1<<3,
		Offset		= 1<<4,
        Rotation    = 1<<5,
	}

	/// <summary>
	/// Default is zero for groups with no scan setting.
	/// </summary>
	public enum GroupScanType
	{
		Default,
		Custom,
		PassThrough,
		AlwaysScan,
		Scan = Custom,
	}

	/// <summary>
	/// None is zero and draws no highlight.
	/// </summary>
	public enum HighlightStyle
	{
		None,
		Outline,
		Invert,
		Overlay,
		Zoom
	}

	public enum HighlightDrawTime
	{
		BeforeContent,
		AfterContent,
		All
	}

	/// <summary>
	/// ButtonTypeForPicker lists only the first four kinds; keep their order identical so values
	/// convert directly.
	/// </summary>
	public enum ButtonType
	{
		Standard,
		Symbolate,
		WordPredictor,
        Group,
		PhrasePredictor,
        CharPredictor,
        Label,
        Normal = Standard
	}

    public enum ButtonTypeForPicker
    {
        Standard,
        Symbolate,
        WordPredictor,
        Group,
    }

	/// <summary>
	/// RowCol fills a row before moving to the next.
	/// </summary>
	public enum FillOrder
	{
		RowCol,
		ColRow
	}

	public enum CheckboxType
	{
		CheckBox,
		RadioButton,
		Radio = RadioButton,
	}

	public enum FolderOrder
	{
		Beginning,
		End
	}

	/// <summary>
	/// SaveFile is the only operation that writes.
	/// </summary>
	public enum FilePickerOperation
	{
		OpenFile,
		OpenDir,
		OpenMultiple,
		SaveFile
	}

	/// <summary>
	/// Plain is zero and gives the text without markup.
	/// </summary>
	public enum GetTextType
	{
		Plain,
		TextMarkup,
		Speaking,
		DocumentMarkup,
		// The rich text editor's names: all of the markup, and the content's own markup
		FullText = DocumentMarkup,
		ContentText = TextMarkup,
		// The designer's name for the text as typed, without markup
		Summary = Plain
	}

	public enum HitTestContext   // Some objects (particularly AtomGenericButton-derived) behave differently in different 
	{                            // contexts.  This is used to indicate those different contexts.

		Unspecified,  // The default state, indicates that we aren't doing a MouseDown, MouseMove, or MouseUp. 
		MouseDown,    // We are doing the initial mouse down, so the button should ensure that the dragging object does not capture the mouse before the default handling occurs.
		MouseMove,    // The dragging object has already captured the cursor, so the button should allow things to be completed normally.
		MouseUp,      // The final mouse up.  This may be treated the same as MouseMove, or the button may (intentionally) behave differently in this context.
		MouseDoubleClick, // We have received a MouseDoubleClick event because the user actually double clicked something, so the button should behave the same way it would for a mouse up.
		SelectDown,   // Usually we just want to use the MouseDown.  However this is also available for the buttons which explicitly work with switches, and behave differently there.
		SelectUp      // See above.
	}
    
    /// <summary>
    /// Low bits hold capabilities; bits from 0x01000000 up are hit-test options, and
    /// HitTestAllFlags masks that byte.
    /// </summary>
    [Flags]
    public enum Capability : uint
    {
        /// <summary>
        /// Basic capabilities that can be applied to Atoms outside the atom tree. 
        /// </summary>
        
        // Atoms with this capability can receive select events.  If only on level0, scanning will be set
        // to select by title.
        None	= 0,
        Selectable = 1,

        // Atoms with this capability can receive keyboard events.
        Editable = 2,

        // Atoms with this capability can receive mouse and keyboard events.
        Modifiable = 4,

        /// <summary>
        /// Extended capabilities that are only applicable to Atoms in an atom tree.
        /// </summary>

        // This capability is required to add children.
        AcceptChildren = 8,

        // When this capability is not set, the object can only be selected at its topmost level.
        ModifySelectable = 16,

        // Atoms with this capability can be moved.
        Movable = 32,

        // Atoms with this capability will be saved in Atlas file.
        Saveable = 64,

        // Atoms with this capability can enter a edit-in-place mode, and also the ability to insert text into the current cursor position.
        // This capability will require that the text cursor be synchronized with the child text edit objects.
        EditInPlace = 128,

        // Atoms with this capability can receive focus.
        Focusable = 256,

        // Atoms with this capability are top level atoms. They can be added to the world. A view can only contain one top level atom.
        TopLevel = 512,

        // If an atom is swappable, it means that its parent can change its width and height in accordance with how other atoms
        // are positioned relative to this atom. 
        Swappable = 1024,

        // If an atom is the child of a System Button, it has this capability. `
        SystemButton = 2048,

        // Dynamic is used in combination with EditInPlace capability. If Dynamic is turned off and the object has EditInPlace capability only, 
        // the cursor will synchronize with all the child objects. If Dynamic capability is turned on, the cursor will only synchronize 
        // with the child atoms that are visible. Normally, AseVar2 objects have no applicable Dynamic capability. Various TMeter 
        // test objects have Dynamic capability.
        Dynamic = 4096,

        // If a atom has Sizable flag, there will be sizing tab at the bottom right corner of the component to resize the atom.
        Sizable = 8192,

        // Atoms with this capability take part in transliteration of a message window's text.
        Transliterable = 16384,

        // Atoms with these are drawn while designing, while running, and while editing in the front end.
        DesignTime = 32768,
        RunTime = 65536,
        RubiconEditing = 131072,

        // Atoms with this capability can be picked out in design mode.
        IsDesignSelectable = 262144,

        /// <summary>
        /// Mask for every hit-test option bit; new options must stay inside the top byte.
        /// </summary>
        HitTestAllFlags = 0xFF000000,
        // We don't want 'HitTestIgnoreSelf' when we scroll up or down to restore the correct capability set
        HitTestIgnoreSelf   = 0x02000000,
        HitTestClientRect   = 0x04000000,
        HitTestAllowDisabled= 0x08000000,
        HitTestAllowHidden  = 0x10000000,
        HitTestAllowLocked  = 0x20000000,

        // Options that apply to the atom a hit test starts at, not to its children.
        TestFirstMask = HitTestIgnoreSelf | HitTestClientRect
    }

    /// <summary>
    /// All is 7, covering the three flags; raise it when adding one.
    /// </summary>
    [Flags]
    public enum HostOverrideFlags :uint
    {
        None                = 0,
        SwipeStyle          = 1 << 0,
        ScrollVis           = 1 << 1,
        ScrollSize          = 1 << 2,
        All                 = 7
    }

    /// <summary>
    /// Property categories in display order; Type is zero.
    /// </summary>
    public enum AtomPropertyGroup : int
    {
        Type = 0,
        Layout,
        Content,
        Background,
        Font,
        Symbolate,
        Theme,
        Style,
        StyleOverride,
        Status,
        Programming,
        DragNDrop
    };

    /// <summary>
    /// SubClassId is pinned at 5, leaving 2 to 4 unused; later members number from there, and
    /// inserting one shifts every value after it.
    /// </summary>
    public enum AtomPropertyType   // These must be kept synchronized with the same enum in the Atom DLL's Atom.idl
    {
        Text,                           // in wide string
        Font,                          // font name
        SubClassId = 5,                // subclass id of the atom
        Shape,                         // Shape of the atom.
        BgColor,                      // background color
        BgGradient,                   // Gradient type, none, top-down, and etc. 
        BgGradientColor,              // Gradient color when atom BgGradient is other than none. 
        BorderColor,                  // border color of a frame
        BorderWidth,                  // border width
        BorderStyle,                  // border style
        SymLayout,                    // placement of symbol in compound button, number from 0-5
        Hidden,                       // whether to hide the object, used to decide whether an object is visible
        Disabled,                     // whether the object is disabled
        ObjectName,                   // object name
        Events,                       // event handlers for the object
        Symbol,                       // If custom symbol or alernate language symbol is enabled for the current picture, show it
        VocabularyList,               // vocabulary list saved for a tabbed vocabulary list box
        Locked,                       // the flag to indicate whether the builder locks down the button or not.
        Video,                        // video associated with the button symbol
        VideoPreview,                 // play video on mouse hovering over the button
        BasicColor,                   // basic color of the object, usually for background color
        TagList,                      // tag list for tagging pages

        RichText,                     // text that has proper styling
        RawText,                      // This is RichText stripped of any styling (like subsequent sound cues, and choice lists)
        Symbolate,                    // Text including symbode-style notation, as originally entered.
        FontColor,                    // Font color
        AtomLayoutType,               // Layout mode
        GridRows,                     // Number of fixed grid rows
        GridCols,                     // Number of fixed grid columns
        GridMargin,                   // The maximum allowable margin for a grid icon when using Center snap.
        GridInsert,                   // How objects are inserted in response to a drop event.
        GridSnap,                     // How objects are snapped to the grid, fill the grid or center using the max margin.
        GridVisible,                  // Whether to draw the grid lines
        AutoArrange,                  // AdvAceGraph direction enum
        AutoInsert,                   // FolderOrder setting
        ButtonType,                   // ButtonType setting
		FontBackgroundColor,
        HorizontalJust,               // Horizontal justification
        VerticalJust,                 // Vertical justification
        CheckStateSymbol,             // Symbol of checkbox checked state
        UncheckStateSymbol,           // Symbol of checkbox unchecked state
        CheckboxType,                 // Checkbox type, either regular checkbox or radio button
        MultipleChoiceAnswers,        // Answer List
        Selectable,                   // Whether the object is selectable
        Theme,                        // Whether the object is themable
        SymbolSearch,
        IsTarget,
		DragType,                     // Type of drag the source supports
		SymbolateMode,
		BkgImage,                     // Normal background image
		BkgImagePressed,              // Pressed background image
		BkgImageHot,                  // Hot background image
		BkgImageWrap,                 // Wrap constant for background images
		TargetScanType,               // Scan type for drag targets
		HorizontalAlignment,          // Horizontal text alignment
		VerticalAlignment,            // Vertical text alignment
		Scannable,					  // Whether we should clear scanning for child
		HorizontalPages,              // Whether to split objects up into additional columns
		VerticalPages,                // Whether to split objects up into additional rows                     
        DataBinding,                  // Binded source expression.              
		ClientMargin,				  // Content margin to client rect
		LineLeading,				  // Line leading attribute
        SymEdit,                       // Symedit metadataentry
        MaintainAspect,               // Maintain Aspect when you scale it.
        RealAudioCue,                 // Real Audio Cue for audio files
        TabControls,                  // TabControlsList for popups

        /// <summary>
        /// Generic kinds start at 1000 to keep clear of the fixed property numbers.
        /// </summary>
        Generic = 1000,
        GenericText,
        GenericBool,
        GenericInteger,
        GenericFloat,
        GenericEnum
    }

}
