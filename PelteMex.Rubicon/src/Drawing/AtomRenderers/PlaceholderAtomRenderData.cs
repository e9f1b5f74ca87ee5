/*
 * Holds the one rectangle a placeholder atom draws. It adds no Dispose override of its own.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class PlaceholderAtomRenderData : AtomRenderData
	{
		public RectDrawShape RectShape { get; set; }
	}
}
