/*
 * Carries the text shapes a label produced and disposes each one. A null Shapes sequence is
 * treated as empty.
 */
using System.Collections.Generic;
using System.Linq;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class LabelRenderData : AtomRenderData
	{
		public IEnumerable<IDrawShape> Shapes { get; set; }

		public override void Dispose()
		{
			foreach (IDrawShape shape in Shapes ?? Enumerable.Empty<IDrawShape>())
			{
				shape.Dispose();
			}
		}
	}
}
