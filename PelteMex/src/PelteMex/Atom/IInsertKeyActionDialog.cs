/*
 * System dialog that starts from a list of key-modifier mappings and exposes the edited list
 * through ModKeys.
 */
using System.Collections.Generic;
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface IInsertKeyActionDialog : IAtomSystemDialog
{
    List<KeyModifierMapping> ModKeys { get; }
    void InitializeDialog(List<KeyModifierMapping> modKeys);
}
