namespace PelteMex.Interfaces;

/// <summary>
/// Marks an object that exports atoms.
/// </summary>
public interface IExporter
{
}
