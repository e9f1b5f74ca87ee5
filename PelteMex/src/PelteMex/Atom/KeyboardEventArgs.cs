/*
 * Modifier keys take distinct bits, so they can be OR'ed together: Shift | Alt = 5. SpecialKey
 * values are the control-character codes of Enter, Escape and Tab.
 */
namespace PelteMex.Atom;

public enum ModifierKeys : int
{
    None    = 0,
    Shift   = 1,
    Control = 2,
    Alt     = 4,
    AltGr   = 8,
    CapsLock= 16,
}

public enum SpecialKey
{
    Enter  = '\x0d',
    Escape = '\x1b',
    Tab    = '\x09',
}
