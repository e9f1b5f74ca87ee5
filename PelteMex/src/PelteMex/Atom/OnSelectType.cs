namespace PelteMex.Atom;

/// <summary>
/// Button selection state
/// </summary>
public enum OnSelectType
{
    /// <summary>
    /// Down may toggle state before the selection completes on Up.
    /// </summary>
    Down,   // selection started/selected state toggled
    Up,     // selection completed
    Cancel, // visit canceled
}
