/*
 * System dialog that picks an integer from a start value within optional bounds; the result is
 * read from IntResult.
 */
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface INumberPicker : IAtomSystemDialog
{
    void InitializeDialog(int initial_val, int? min, int? max);
    int IntResult { get; }
}
