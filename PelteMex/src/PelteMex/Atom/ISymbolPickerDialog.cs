/*
 * System dialog that picks a symbol through a media cache manager, starting from a search string;
 * SelectedSymbolId may be null.
 */
namespace PelteMex.Atom;

using PelteMex.Interfaces;
using ProjectSys;

public interface ISymbolPickerDialog : IAtomSystemDialog
{
    string? SelectedSymbolId { get; }
    void InitializeDialog(MpsMediaCacheManager cacheMngr, string title, string initialSearch, bool bTouchToOpen, bool multiSelect, bool showNoneItem);
}
