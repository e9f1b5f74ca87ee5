/*
 * Text-entry system dialog with a prompt, optional seed text and a numeric flag; Text gives the
 * result.
 */
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface IStringPicker : IAtomSystemDialog
{
    void InitializeDialog(string prompt, string? seed, bool numeric);
    string Text { get; }
}
