namespace PelteMex.Atom;

/// <summary>
/// Where an atom sits across the width of its layout cell.
/// </summary>
public enum HorizontalAlign
{
    Left,
    Center,
    Right,
}
