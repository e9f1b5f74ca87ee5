/*
 * System dialog that reports the atom types it modifies as a read-only collection.
 */
namespace PelteMex.Interfaces;

using System;
using System.Collections.ObjectModel;

public interface IAtomModifyMenu : IAtomSystemDialog
{
    ReadOnlyCollection<Type> AtomTypesModified { get; }
}
