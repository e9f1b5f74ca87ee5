namespace PelteMex.Interfaces;

/// <summary>
/// Marks an object of the atom model (pages, buttons, dialogs) to code that does not reference the atom classes.
/// </summary>
public interface IAtom : System.IDisposable
{
}
