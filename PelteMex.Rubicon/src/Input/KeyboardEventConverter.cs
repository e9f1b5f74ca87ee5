using System;
using System.Collections.Generic;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Turns the front end's key events into the engine's key arguments. The key code comes from
    /// the physical key (Code, such as "KeyA" or "ArrowLeft"), or from Key when no code is given.
    /// </summary>
    public static class KeyboardEventConverter
    {
        private static readonly Dictionary<string, Keys> Names = new Dictionary<string, Keys>
        {
            { "Backspace", Keys.Back }, { "NumpadEnter", Keys.Return }, { "ArrowLeft", Keys.Left },
            { "ArrowRight", Keys.Right }, { "ArrowUp", Keys.Up }, { "ArrowDown", Keys.Down },
            { "ShiftLeft", Keys.ShiftKey }, { "ShiftRight", Keys.ShiftKey }, { "ControlLeft", Keys.ControlKey },
            { "ControlRight", Keys.ControlKey }, { "AltLeft", Keys.Menu }, { "AltRight", Keys.Menu },
            { "MetaLeft", Keys.LWin }, { "MetaRight", Keys.RWin }, { "CapsLock", Keys.Capital },
            { "ScrollLock", Keys.Scroll }, { "PrintScreen", Keys.Snapshot }, { "ContextMenu", Keys.Apps },
            { "Minus", Keys.OemMinus }, { "Equal", Keys.Oemplus }, { "Comma", Keys.Oemcomma },
            { "Period", Keys.OemPeriod }, { "Slash", Keys.OemQuestion }, { "Semicolon", Keys.OemSemicolon },
            { "Quote", Keys.OemQuotes }, { "Backquote", Keys.Oemtilde }, { "BracketLeft", Keys.OemOpenBrackets },
            { "BracketRight", Keys.OemCloseBrackets }, { "Backslash", Keys.OemPipe }, { "NumpadAdd", Keys.Add },
            { "NumpadSubtract", Keys.Subtract }, { "NumpadMultiply", Keys.Multiply }, { "NumpadDivide", Keys.Divide },
            { "NumpadDecimal", Keys.Decimal }, { " ", Keys.Space }, { "Esc", Keys.Escape },
            { "Shift", Keys.ShiftKey }, { "Control", Keys.ControlKey }, { "Alt", Keys.Menu }, { "Meta", Keys.LWin },
        };

        public static Keys GetModifiers(KeyStateEvent e)
        {
            Keys modifiers = Keys.None;
            if (e.ShiftKey) modifiers |= Keys.Shift;
            if (e.CtrlKey) modifiers |= Keys.Control;
            if (e.AltKey) modifiers |= Keys.Alt;
            return modifiers;
        }

        public static Keys GetKeyCode(KeyboardEvent e)
        {
            string name = string.IsNullOrEmpty(e.Code) ? e.Key : e.Code;
            if (string.IsNullOrEmpty(name))
            {
                return Keys.None;
            }
            if (Names.TryGetValue(name, out Keys key))
            {
                return key;
            }
            if (name.Length == 1 && char.IsLetterOrDigit(name[0]))
            {
                return char.IsDigit(name[0]) ? Keys.D0 + (name[0] - '0') : (Keys)char.ToUpperInvariant(name[0]);
            }
            if (name.Length == 4 && name.StartsWith("Key"))
            {
                return (Keys)char.ToUpperInvariant(name[3]);
            }
            if (name.Length == 6 && name.StartsWith("Digit"))
            {
                return Keys.D0 + (name[5] - '0');
            }
            if (name.Length == 7 && name.StartsWith("Numpad") && char.IsDigit(name[6]))
            {
                return Keys.NumPad0 + (name[6] - '0');
            }
            // Names the engine shares with the front end: Enter, Tab, Escape, Space, Delete, Home,
            // End, PageUp, PageDown, Insert, Pause, NumLock, F1 to F24.
            if (char.IsLetter(name[0]) && Enum.TryParse(name, out key))
            {
                return key;
            }
            return Keys.None;
        }

        public static KeyEventArgs ToEventArgs(KeyboardEvent e)
        {
            Keys keyCode = GetKeyCode(e);
            Keys modifiers = GetModifiers(e);
            return new KeyEventArgs(keyCode | modifiers, keyCode, modifiers, (int)keyCode, e.CtrlKey, e.AltKey, e.ShiftKey);
        }

        /// <summary>
        /// A key press follows only a key that types one character with no control, alt or meta
        /// key held; other keys are handled from their key down.
        /// </summary>
        public static KeyPressEventArgs ToKeyPressEventArgs(KeyboardEvent e)
        {
            if (e.Key == null || e.Key.Length != 1 || e.CtrlKey || e.AltKey || e.MetaKey)
            {
                return null;
            }
            return new KeyPressEventArgs(e.Key[0]);
        }
    }
}
