namespace PelteMex.Interfaces;

/// <summary>
/// Marks the atom window that system dialogs open in.
/// </summary>
public interface IMainWindow
{
}
