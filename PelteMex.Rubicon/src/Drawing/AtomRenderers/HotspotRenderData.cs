/*
 * Holds the single optional rectangle shape a hotspot draws and disposes it, allowing for null
 * when none was created.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class HotspotRenderData : AtomRenderData
	{
		public RectDrawShape RectShape { get; set; }

		public override void Dispose()
		{
			RectShape?.Dispose();
		}
	}
}
