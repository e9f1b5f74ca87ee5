/*
 * Holds a tab control's shapes: the control background, a tab rectangle with its own background,
 * and one shape list per tab, each with an optional symbol.
 */
using System.Collections.Generic;
using Common.NetStandard.RubiconInterface;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class TabControlRenderData : AtomRenderData
	{
		public List<IDrawShape> ControlBackground { get; set; }
		public AtomRect TabRect { get; set; }
		public List<IDrawShape> TabBackground { get; set; }
		public List<TabRenderShapeData> TabShapes { get; set; }

		public override void Dispose()
		{
			ControlBackground?.ForEach(x => x.Dispose());
			TabBackground?.ForEach(x => x.Dispose());
			// Each tab's own shape list is disposed, and a tab whose list is null is skipped.
			TabShapes?.ForEach(t => t.TabDrawShapes?.ForEach(x => x.Dispose()));
		}
	}

	public class TabRenderShapeData
	{
		public List<IDrawShape> TabDrawShapes { get; set; }

		public TabSmartSymRenderData TabSmartSymbol { get; set; }
	}
}
