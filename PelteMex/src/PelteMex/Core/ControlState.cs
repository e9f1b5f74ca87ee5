namespace PelteMex.Core
{
    /// <summary>
    /// The state a control is drawn in. The cs-prefixed names, Hot and Down are older names of the
    /// same states.
    /// </summary>
    public enum ControlState
    {
        Normal,
        csNormal = Normal,
        Hover,
        Hot = Hover,
        Pressed,
        Down = Pressed,
        Disabled,
        csDisabled = Disabled,
        Focus,
        PressedFocus,
        Cursor,
        HoverIndeterminate,
        PressedIndeterminate,
        Activated,
        ActivatedHover,
        ActivatedPressed,
        ActivatedDisabled,
        Playback,
        Highlighted,
        AppOn,
        Inactive,
        On,
        Off,
        csSelected
    }
}
