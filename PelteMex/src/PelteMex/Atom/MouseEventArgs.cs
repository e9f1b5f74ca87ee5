namespace PelteMex.Atom;


#region MouseEventArgs
/// <summary>
/// Select members report selection phases separately from raw pointer Down, Up and Move.
/// </summary>
public enum MouseActionType
{
    Down,
    Move,
    Up,
    DoubleClick,
    Wheel,
    SelectDown,
    SelectUp,
    SelectCancel,
    Cancel = SelectCancel,
}

/// <summary>
/// Scanning/touch-enter differentiates how a column/row/item
/// is selected by how long it is occluded by the mouse pointer.
/// VisionKeys use pointer blockage as the selection mechanism.
/// </summary>
public enum MousePauseSelectType
{
    /// <summary>
    /// ExternalSwitch selects through a switch instead of waiting for the pause timer.
    /// </summary>
    Pause,
    ExternalSwitch,
}
#endregion
