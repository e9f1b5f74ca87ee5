namespace PelteMex.Atom;

/// <summary>
/// Whether the main window's dialogs are atom pages or the host's own windows.
/// </summary>
public enum MainWindowDialogRetrievalMode
{
    Atom,
    Windows,
}
