/*
 * System dialog picking one string from a titled list; SetListFontSize sets the list's point size
 * and CurrentValue gives the choice.
 */
namespace PelteMex.Atom;

using System.Collections.Generic;
using PelteMex.Interfaces;

public interface IStringListPickerDialog : IAtomSystemDialog
{
    void SetListFontSize(int ptSz);
    void InitializeDialog(string title, List<string> items);
    string CurrentValue { get; }
}
