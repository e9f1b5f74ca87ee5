using System;
using System.Drawing;

namespace PelteMex.Core
{
    /// <summary>
    /// The drawing context atoms are drawn into; the host implements it.
    /// </summary>
    public interface IAtomDC : IDisposable
    {
        bool IsPrintDc { get; }
        AtomDcState GetState();
        void SetState(AtomDcState state);
        void ResetClipping();
        /// <summary>
        /// Maps drawing through transform and clips it to size; false when nothing is left visible.
        /// </summary>
        bool SetClientSpace(AtomMatrix transform, Size size);
        bool SetClientSpace(AtomMatrix transform, Rectangle clipRect);
        void Resize(Size size);
    }
}
