/*
 * System dialog that edits a label, a list of symbol references and a current reference. All three
 * are nullable settable properties, and InitializeDialog seeds the first two.
 */
namespace PelteMex.Atom;

using System.Collections.Generic;
using PelteMex.Interfaces;
using PelteMex.LWData;

public interface ISymbolateBtnEditor : IAtomSystemDialog
{
    void InitializeDialog(List<SymbolReference>? symbolRefList, string? label);
    string? CurLabel { get; set; }
    List<SymbolReference>? CurSymbolRefList { get; set; }
    SymbolReference? CurSymbolRef { get; set; }
}
