/*
 * System dialog given a file path through PlayFile, which reports its outcome as a bool.
 */
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface IVideoPlayerDialog : IAtomSystemDialog
{
    bool PlayFile(string file);
}
