/*
 * Holds the optional image shape for a smart symbol and disposes it if one was made.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class SmartSymRenderData : AtomRenderData
	{
		public ImageDrawShape Image { get; set; }

		public override void Dispose()
		{
			Image?.Dispose();
		}
	}
}
