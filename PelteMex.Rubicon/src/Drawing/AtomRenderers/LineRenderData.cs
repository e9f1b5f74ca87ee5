/*
 * Holds the one line shape a Line atom produces. It adds no Dispose override of its own.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class LineRenderData : AtomRenderData
	{
		public LineDrawShape Line { get; set; }
	}
}
