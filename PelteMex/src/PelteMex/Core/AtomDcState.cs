using System.Drawing;

namespace PelteMex.Core
{
    /// <summary>
    /// A drawing context's transform and clip, saved by IAtomDC.GetState and put back by SetState.
    /// </summary>
    public class AtomDcState
    {
        public AtomMatrix Transform { get; set; }
        public RectangleF Clip { get; set; }
    }
}
