/*
 * Declares the shared vocabulary of the designer. It holds enums for tools, operations, alignment,
 * repositioning, spacing, selection and operation cancellation. It also holds flags and styles for
 * selection frames, the interfaces for the design manager and design tool providers, and the
 * results of a button placement operation. None of these types has behaviour of its own.
 */
using System;
using System.Collections.Generic;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.AppManager.Ops;
using PelteMex.Core;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

#region DesignManager
namespace PelteMex.AppManager
{
    /// <summary>
    /// Members take implicit values by position, so inserting or reordering one renumbers every
    /// member after it.
    /// </summary>
    public enum DesignToolType
    {
        Selector,
        DynamicSelector,
        Button,
        GroupButton,
        WordPrediction,
        TargetButton,
        PhrasePrediction,
        HotSpot,
        FreeformButton,
        FreeformHotSpot,
        /// <summary>
        /// Shape members carry a ShapeTool attribute naming a theme ShapeType. Members without it,
        /// such as RectArray and the controls after it, have no shape attached.
        /// </summary>
        [ShapeTool(PelteMex.Themes.ShapeType.Rectangle)]
        ShapeRectangle,
        [ShapeTool(PelteMex.Themes.ShapeType.RoundedRect1)]
        ShapeRoundedRect1,
        [ShapeTool(PelteMex.Themes.ShapeType.RoundedRect2)]
        ShapeRoundedRect2,
        [ShapeTool(PelteMex.Themes.ShapeType.RoundedRect3)]
        ShapeRoundedRect3,
        [ShapeTool(PelteMex.Themes.ShapeType.RoundedRect4)]
        ShapeRoundedRect4,
        [ShapeTool(PelteMex.Themes.ShapeType.RectangleChiseledEdge)]
        ShapeRectangleChiseledEdge,
        [ShapeTool(PelteMex.Themes.ShapeType.Folder)]
        ShapeFolder,
        [ShapeTool(PelteMex.Themes.ShapeType.Circle)]
        ShapeCircle,
        [ShapeTool(PelteMex.Themes.ShapeType.Capsule)]
        ShapeCapsule,
        [ShapeTool(PelteMex.Themes.ShapeType.Triangle)]
        ShapeTriangle,
        [ShapeTool(PelteMex.Themes.ShapeType.Hexagon)]
        ShapeHexagon,
        [ShapeTool(PelteMex.Themes.ShapeType.Octagon)]
        ShapeOctagon,
        [ShapeTool(PelteMex.Themes.ShapeType.Explosion)]
        ShapeExplosion,
        [ShapeTool(PelteMex.Themes.ShapeType.SpeechBubble)]
        ShapeSpeechBubble,
        [ShapeTool(PelteMex.Themes.ShapeType.Cloud)]
        ShapeCloud,
        [ShapeTool(PelteMex.Themes.ShapeType.LeftArrow)]
        ShapeLeftArrow,
        [ShapeTool(PelteMex.Themes.ShapeType.RightArrow)]
        ShapeRightArrow,
        [ShapeTool(PelteMex.Themes.ShapeType.UpArrow)]
        ShapeUpArrow,
        [ShapeTool(PelteMex.Themes.ShapeType.DownArrow)]
        ShapeDownArrow,
        [ShapeTool(PelteMex.Themes.ShapeType.Checkmark)]
        ShapeCheckmark,
        [ShapeTool(PelteMex.Themes.ShapeType.Frame1)]
        ShapeFrame1,
        [ShapeTool(PelteMex.Themes.ShapeType.Frame2)]
        ShapeFrame2,
        [ShapeTool(PelteMex.Themes.ShapeType.Frame3)]
        ShapeFrame3,
        [ShapeTool(PelteMex.Themes.ShapeType.Folder2)]
        ShapeFolder2,
        RectArray,
        CircArray,
        Line,
        Label,
        SymbolateButton,
        MessageWindow,
        ScanOrder,
        Pan,
        Zoom,
        Video,
        GroupBox,
        SearchBox,
        CheckBox,
        RadioButton,
        TextBox,
        TabView,
        Symbol,
        VocabularyListBox,
        ListView,
        Slider,
        ComboBox,
        DropDownButtonList,
        MultipleChoiceQuestion,
        SymbolTool,
        Gadget
    }

    /// <summary>
    /// Several names repeat from DesignToolType, but the numbering differs. Pan is 10 here and 41
    /// there, so converting by number does not pair same-named members.
    /// </summary>
    public enum DesignOpType
    {
        Selection,
        DynamicSelection,
        RectArray,
        CircArray,
        Marquee,
        Move,
        Resize,
        GenericPlacement,
        FreeformCreation,
        Zoom,
        Pan,
        ScanOrder
    }

    /// <summary>
    /// Gathers the design-mode tool state, grid settings, spray spacing and style clipboard,
    /// together with Load and SaveUserSettings.
    /// </summary>
    public interface IDesignManager
    {
        PelteMex.Atom.MainWindow ToolMainWnd { get; }
        List<DesignTool> ToolList { get; }
        DesignToolType DefaultTool { get; set; }
        SelectionType SelectionType { get; }
        bool RevertToSelectorTool { get; set; }
        PelteMex.Atom.AtomStyle ClipboardStyle { get; set; }

        bool GridVisible { get; set; }
        bool GridSnap { get; set; }
        int GridSize { get; set; }

        int SprayToolSpacingX { get; set; }
        int SprayToolSpacingY { get; set; }

        bool ClipboardCanPaste();
        void ClipboardClear();
        void ClipboardClear(PelteMex.Atom.MainWindow mainWnd);
        void Load();
        void SaveUserSettings();
    }

    public enum AlignmentType
    {
        Left,
        Right,
        HCenter,
        Top,
        Bottom,
        VCenter,
        Center,
        Grid,
        GridSize,
        GridSizeAndPos
    }

    public enum RepositionType
    {
        HCenter,
        VCenter,
        Center,
        Width,
        Height,
        Size,
        SwapContents,
        SwapPositions,
        AlphabetizeContents,
        AlphabetizePositions,
        ShuffleContents,
        ShufflePositions,
        BringToFront,
        SendToBack,
        BringForward,
        SendBackward,
        FillInParent,
        Gridify,
        GridifyInParent
    }

    public enum SelectionType
    {
        Window,
        Crossing
    }

    /// <summary>
    /// Four horizontal and four vertical members (Same, Inc, Dec, Remove) appear in matching order,
    /// so HorzSame is 0 and VertSame is 4.
    /// </summary>
    public enum SpacingType
    {
        HorzSame,
        HorzInc,
        HorzDec,
        HorzRemove,
        VertSame,
        VertInc,
        VertDec,
        VertRemove
    }
}
#endregion //DesignManager

#region Design Tools And Ops

namespace PelteMex.AppManager
{
    public enum OpCancelReason
    {
        ToolChange,
        EscapePressed,
        DragDropCanceled,
        NewOpSpawned,
        PageChanged,
        ModeChanged,
        ObjectInvalid,
    }

    /// <summary>
    /// A byte-sized set of combinable bits: HasNS | HasEW is 3, and adding IsSelection and IsResize
    /// gives 15.
    /// </summary>
    [Flags]
    public enum SelectionFrameCaps : byte
    {
        None = 0,
        HasNS = 1 << 0,
        HasEW = 1 << 1,

        IsSelection = 1 << 2,
        IsResize = 1 << 3,
    }

    /// <summary>
    /// A plain enum rather than flags, so a value holds exactly one of these styles.
    /// </summary>
    public enum SelectionFrameStyle
    {
        None,
        Ghost,
        GhostResize,
        FirstSelection,
        FirstSelectionResize,
        Selection,
        SelectionResize,
    }

    public interface IDesignToolProvider
    {
        ToolItem[] GetToolAtoms(PelteMex.Atom.MainWindow mainWindow);
        void CancelOp();
        void CommitOp();
    }
}

namespace PelteMex.AtlasCore.AppManager.Ops
{
    /// <summary>
    /// Canceled and Failed both have the value 0 and compare equal; AddTo follows as 1, Replace as
    /// 2 and AddToHandled as 3.
    /// </summary>
    public enum ButtonPlacementOpResult
    {
        Canceled = 0,
        Failed = 0,
        AddTo,
        Replace,
        AddToHandled
    }
}
#endregion//Design Tools And Ops
