using System.Threading;

using PelteMex.Atom.Render;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render
{
    /// <summary>
    /// An image shared by its owner and the shapes that draw it. The owner holds the first
    /// reference; the image is disposed when the last reference goes.
    /// </summary>
    public class RefCountedImageProxy : ImageProxy
    {
        private int _refCount = 1;

        public RefCountedImageProxy(IImage image)
            : base(image)
        {
        }

        public void AddRef()
        {
            Interlocked.Increment(ref _refCount);
        }

        public void RemoveRef()
        {
            if (Interlocked.Decrement(ref _refCount) == 0)
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Gives up one reference.
        /// </summary>
        public override void Dispose()
        {
            RemoveRef();
        }
    }
}
