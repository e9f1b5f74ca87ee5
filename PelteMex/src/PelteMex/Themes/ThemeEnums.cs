namespace PelteMex.Themes
{
    /// <summary>
    /// The shapes a theme can draw, in the order of the theme's shape list. The older names
    /// (RoundRect, RoundRectangle, Oval, CheckMark, ...) are the same shapes.
    /// </summary>
    public enum ShapeType
    {
        Rectangle,
        RoundedRect1,
        RoundedRect = RoundedRect1,
        RoundRect = RoundedRect1,
        RoundRectangle = RoundedRect1,
        Round = RoundedRect1,
        RoundedRect2,
        RoundRectangle2 = RoundedRect2,
        RoundedRect3,
        RoundRectangle3 = RoundedRect3,
        RoundedRect4,
        RectangleChiseledEdge,
        Folder,
        Circle,
        Oval = Circle,
        Ellipse = Circle,
        Capsule,
        Triangle,
        Hexagon,
        Octagon,
        Explosion,
        SpeechBubble,
        Cloud,
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow,
        Checkmark,
        CheckMark = Checkmark,
        Check = Checkmark,
        Frame1,
        Frame2,
        Frame3,
        Folder2,
        BubbleUL,
        RoundedPixels2,
        RoundedPixels4,
        RoundedPixels15
    }

    public enum ThemeGradient
    {
        None,
        NoGradient = None,
        Horizontal,
        Vertical,
        VerticalGradient = Vertical,
        ToBottom = Vertical,
        BottomUp,
        LeftDiagonal,
        TopLeftToBottomRight = LeftDiagonal,
        DiagonalUp,
        RadialOutward,
        DownSemiCircular,
        Diag0a255,
        Diag50a205
    }

    /// <summary>
    /// Line styles; Solid is 0, Dash 1 and Dot 2. Normal and Smooth are solid lines.
    /// </summary>
    public enum ThemeLineStyle
    {
        Solid,
        Normal = Solid,
        Smooth = Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }

    /// <summary>
    /// The classes of a theme, the index into its class table. MAX_THEME_CLASS means no class of
    /// its own: such an atom takes its parent's.
    /// </summary>
    public enum ThemeClassType
    {
        Window,
        WINDOW = Window,
        Button,
        BUTTON = Button,
        Edit,
        EDIT = Edit,
        TextBox = Edit,
        Groupbox,
        GroupBox = Groupbox,
        GROUPBOX = Groupbox,
        Line,
        LINE = Line,
        Tab,
        TabControl = Tab,
        TABCONTROL = Tab,
        StateControl,
        State = StateControl,
        STATECONTROL = StateControl,
        ComboBox,
        Combo = ComboBox,
        COMBOBOX = ComboBox,
        ScrollBar,
        Scrollbar = ScrollBar,
        SCROLLBAR = ScrollBar,
        TypeCount,
        MAX_THEME_CLASS = TypeCount
    }

    /// <summary>
    /// Slots of a theme's class table, the same numbers as ThemeClassType.
    /// </summary>
    public enum ThemeClassId
    {
        Window = ThemeClassType.Window,
        Button = ThemeClassType.Button,
        Edit = ThemeClassType.Edit,
        Groupbox = ThemeClassType.Groupbox,
        Line = ThemeClassType.Line,
        Tab = ThemeClassType.Tab,
        StateControl = ThemeClassType.StateControl,
        ComboBox = ThemeClassType.ComboBox,
        ScrollBar = ThemeClassType.ScrollBar
    }

    /// <summary>
    /// Groups of subclasses within a theme class. Default and DefaultGroup are one group.
    /// </summary>
    public enum ThemeSubClassGroup
    {
        Generic,
        PropertyGroup,
        ColorIndex,
        System,
        Wrapped,
        Rubicon,
        Standard,
        Default,
        DefaultGroup = Default,
        Buttons,
        StateControl
    }

    /// <summary>
    /// The inner rectangles a subclass can work out from a control's rectangle.
    /// </summary>
    public enum ThemeRect
    {
        Shape,
        Client,
        Text,
        BodyClientRect,
        ContainerControlArea
    }

    public enum ThemeClipContent
    {
        Fit,
        ParentRect
    }

    public enum ThemePartDimension
    {
        Thickness
    }
}
