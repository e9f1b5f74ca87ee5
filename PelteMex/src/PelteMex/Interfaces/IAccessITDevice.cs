namespace PelteMex.Interfaces;


#region Public Enums
/// <summary>
/// Keyboard action
/// </summary>
public enum ComputerAccessKeyType
{
    /// <summary>
    /// PressRelease sends a press followed by its release.
    /// </summary>
    Press,
    Release,
    PressRelease
}

/// <summary>
/// Mouse button action
/// </summary>
public enum ComputerAccessMouseButton
{
    PressLeft,
    PressRight,
    ReleaseLeft,
    ReleaseRight,
    ClickLeft,
    ClickRight,
    DblClickLeft,
    DblClickRight
}

/// <summary>
/// Mouse motion direction
/// </summary>
public enum ComputerAccessMouseDir
{
    /// <summary>
    /// Eight compass steps clockwise from North, for direction moves on the remote mouse.
    /// </summary>
    North,
    Northeast,
    East,
    Southeast,
    South,
    Southwest,
    West,
    Northwest
}

/// <summary>
/// Mouse movement range
/// </summary>
public enum ComputerAccessMouseSpeed
{
    /// <summary>
    /// Scales how far each remote mouse move travels.
    /// </summary>
    Slow,
    Medium,
    Fast
}

/// <summary>
/// Common non-dispatchable keyboard keys
/// </summary>
public enum ComputerAccessSpecialKey
{
    // Common
    Enter,
    /// <summary>
    /// Keys with no character of their own, sent by key code to the remote machine.
    /// </summary>
    Escape,
    F1,
    F2,
    F3,
    F4,
    F5,
    F6,
    F7,
    F8,
    F9,
    F10,
    F11,
    F12,
    PrintScr,
    SysRq,
    ScrollLock,
    Pause,
    Break,
    Backspace,
    CapsLock,
    LeftShift,
    RightShift,
    LeftCtrl,
    RightCtrl,
    LeftAlt,
    RightAlt,
    Ins,
    NumKeypadIns,
    Home,
    NumKeypadHome,
    PageUp,
    NumKeypadPageUp,
    Del,
    NumKeypadDel,
    End,
    NumKeypadEnd,
    PageDown,
    NumKeypadPageDown,
    Up,
    NumKeypadUp,
    Left,
    NumKeypadLeft,
    Right,
    NumKeypadRight,
    Down,
    NumKeypadDown,
    NumLock,
    NumKeypadDivide,
    NumKeypadMultiply,
    NumKeypadSubtract,
    NumKeypadAdd,
    NumKeypadEnter,
    NumKeypad0,
    NumKeypad1,
    NumKeypad2,
    NumKeypad3,
    NumKeypad4,
    NumKeypad5,
    NumKeypad6,
    NumKeypad7,
    NumKeypad8,
    NumKeypad9,
    NumKeypadDecimal,
    NumKeypadEqual,

    // Mac
    Option,
    /// <summary>
    /// Keys of a Mac keyboard, for a remote Mac.
    /// </summary>
    Command,

    // Extras
    F13,
    F14,
    F15,
    Tab,
    Clear,
}

/// <summary>
/// Remote-device type
/// </summary>
public enum ComputerAccessType
{
    /// <summary>
    /// Values are distinct bits starting at none, so a zero value means no remote output.
    /// </summary>
    None = 0x00,
    AccessIT = 0x01,
    BluetoothAccessIT = 0x02,
}

#endregion

/// <summary>
/// Device encapsulating remote output
/// </summary>
public interface IAccessITDevice
{
    #region Public Functions
    /// <summary>
    /// Is the device connected?
    /// </summary>
    bool IsAccessTypeAvailable(ComputerAccessType accessType, ref string message);

    /// <summary>
    /// Initializes hardware environment, connects to remote device and show it activated
    /// </summary>
    ComputerAccessType AccessType { get; set; }

    /// <summary>
    /// Speed of mouse motion
    /// </summary>
    ComputerAccessMouseSpeed MouseSpeed { get; set; }

    /// <summary>
    /// Output retargeted char to the remote output device using character mapping built into the remote device
    /// </summary>
    /// <param name="character">Character to send to the remote device</param>
    void AltOutChar(char character);

    /// <summary>
    /// Press a non-dispatchable virtual key on the remote device
    /// </summary>
    /// <param name="key">Key to send</param>
    void KeyboardPress(int key);

    /// <summary>
    /// Release a non-dispatchable virtual key on the remote device
    /// </summary>
    /// <param name="key">Key to send</param>
    void KeyboardRelease(int key);

    /// <summary>
    /// Press a dispatchable virtual key on the remote device
    /// </summary>
    /// <param name="character">Key to send</param>
    void KeyboardPressASCII(char character);

    /// <summary>
    /// Release a dispatchable virtual key on the remote device
    /// </summary>
    /// <param name="character">Key to send</param>
    void KeyboardReleaseASCII(char character);

    /// <summary>
    /// Output a sequence of ANSI chars to the remote device using the remote device character mapping
    /// </summary>
    void KeyboardSendText(string text);

    /// <summary>
    /// Invoke a mouse click action on the remote device
    /// </summary>
    /// <param name="buttonPress">Click action</param>
    void MouseButton(ComputerAccessMouseButton buttonPress);

    /// <summary>
    /// Move the mouse at the OS level on the remote device
    /// </summary>
    /// <param name="deltaX">X increment</param>
    /// <param name="deltaY">Y increment</param>
    void MouseMove(int deltaX, int deltaY);

    /// <summary>
    /// Does the device have a background process queuing and sending output bytes to the remote device
    /// </summary>
    bool IsWorking { get; }

    /// <summary>
    /// Cancel the background process queuing and sending output bytes to the remote device
    /// </summary>
    void Cancel();

    /// <summary>
    /// Cancel the current item being output to the remote device
    /// </summary>
    void CancelCurrent();

    #endregion
}
