/*
 * System buttons, numbered in order from zero. They cover editing, selection, volume, zoom,
 * alignment and switch inputs, with None last, so inserting a value shifts the number of every
 * later one.
 */
namespace PelteMex.Atom;

public enum SysButton
{
    Dashboard = 0,
    Copy,
    Cut,
    Paste,
    Save,
    SaveAs,
    Undo,
    Redo,
    ScanSelect1,
    ScanSelect2,
    SelectAll,
    DeselectAll,
    SelectNext,
    SelectPrevious,
    VolumeDown,
    VolumeUp,
    ZoomIn,
    ZoomOut,
    Run,
    Preview,
    ProjectSetup,
    HorizontalCenter,
    VerticalCenter,
    AlignTop,
    AlignBottom,
    AlignLeft,
    AlignRight,
    AlignCenter,
    AlignToGrid,
    MousePauseSelect,
    EyeTrackingSelect,
    DeviceSwitch1,
    DeviceSwitch2,
    None

}
