/*
 * Pairs a target atom with a point offset; both can be set freely.
 */
using System.Drawing;

namespace PelteMex.AppManager
{
    public class ToolItem
    {
        public PelteMex.Atom.Atom TargetAtom { get; set; }
        public Point AtomOffset { get; set; }
    }
}
