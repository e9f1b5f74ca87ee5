using PelteMex.Atom;
using System.Drawing;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Fire when Scanner Matrix Mode highlights an atom.  Threading will fire this
    /// on the worker thread that is responsible for tracking scanning state.  This is so
    /// futher work can be done to expand the tree that is currently be scanned.
    /// </summary>
    public delegate void HighlightEventHandler(bool highlightOn, Color highlightColor, HighlightStyle highlightStyle, bool isZoomed);
}
