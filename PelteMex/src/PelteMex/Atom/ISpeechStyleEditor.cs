/*
 * System dialog seeded with a SpeechStyle; the edited style is read from CurrentStyle.
 */
namespace PelteMex.Atom;

using PelteMex.Core;
using PelteMex.Interfaces;

public interface ISpeechStyleEditor : IAtomSystemDialog
{
    void InitializeDialog(SpeechStyle style);
    SpeechStyle CurrentStyle { get; }
}
