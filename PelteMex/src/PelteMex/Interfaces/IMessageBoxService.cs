using AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace PelteMex.Interfaces;

/// <summary>
/// Shows a message box through the host and returns the button chosen.
/// </summary>
public interface IMessageBoxService
{
    DialogReturn Show(string text);
    DialogReturn Show(string text, string caption);
    DialogReturn Show(string text, string caption, MessageBoxButtons buttons);
    DialogReturn Show(string text, string caption, MessageBoxButtons buttons, string[] customButtonLabels);
    DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
    DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);
}
