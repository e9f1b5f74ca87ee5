/*
 * Sound-recording system dialog. InitializeDialog sets the length in seconds and whether Stop is
 * hidden, ShowDialog places the dialog relative to a target atom, and AudioBuffer may be null.
 */
using System.Drawing;
using System.Threading.Tasks;
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface IRecordSoundDialog : IAtomSystemDialog
{
    void InitializeDialog(double totalSeconds, bool hideStopButton);
    Task<DialogReturn> ShowDialog(Atom target, Point offset, HorizontalJust horizontalJust, VerticalJust verticalJust);
    byte[]? AudioBuffer { get; }
}
