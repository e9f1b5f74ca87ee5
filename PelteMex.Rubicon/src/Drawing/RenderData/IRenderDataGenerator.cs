using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.RenderData
{
    /// <summary>
    /// Generates render data for an atom that can be passed to external consuming systems.
    /// First promoted to a base interface so as not to require any external code to load Drawing assemblies
    /// until the render data is actually needed.
    /// </summary>
    public interface IRenderDataGenerator
    {
        /// <summary>
        /// Scale multiplies the atom's size; a null resize keeps the size that scale gives.
        /// </summary>
        List<AtomRenderData> GetRenderData(Atom.Atom atom, float scale, Size? resize = default);
    }
}
