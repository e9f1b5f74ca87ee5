/*
 * Kinds of message-window action, covering clearing and deleting, selection, text insertion,
 * undo/redo, moving and refresh.
 */
namespace PelteMex.Atom;

public enum MsgWndActionType
{
    Clear,
    Delete,
    ClearSelection,
    SetSelection,
    ExtendSelection,
    InsertText,
    UndoRedo,
    Move,
    Refresh,
}
