namespace PelteMex.Atom;

public enum InputMethodType
{
    /// <summary>
    /// Values are stored as integers, so adding or reordering members changes saved settings.
    /// </summary>
    Null = 0,     // Utility values. DO NOT CHANGE THE ORDER OF THESE!
    TouchEnter,
    TouchExit,
    Scanning,
    MousePause,
    EyeTracking,

    /// <summary>
    /// Count of real methods; keep it last so loops over the methods stay correct.
    /// </summary>
    MAX_SelectionMethod,

    // Names the app's hosts use: no input method object, the pointer selecting directly.
    None = Null,
    DirectSelection = Null,
    Mouse = Null,
    Touch = TouchEnter,
}
