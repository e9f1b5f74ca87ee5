namespace PelteMex.Interfaces;

/// <summary>
/// Shows or hides the dashboard window.
/// </summary>
public interface IDashboard
{
    // Called to show or hide the dashboard window.
    void ToggleDashboard();
}
