using PelteMex.Atom.Render;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render
{
    /// <summary>
    /// <see cref="ImageProxy"/> which doesn't dispose of the internal image when disposed,
    /// but instead when calling <see cref="ManualDispose"/>.
    /// </summary>
    public class ManualDisposeImageProxy : ImageProxy
    {
        public ManualDisposeImageProxy(IImage image) : base(image)
        {
        }

        /// <summary>
        /// Callers may dispose freely; the image stays alive until ManualDispose is called.
        /// </summary>
        public override void Dispose()
        {
            // No-op Dispose.
        }

        public virtual void ManualDispose()
        {
            base.Dispose();
        }
    }
}
