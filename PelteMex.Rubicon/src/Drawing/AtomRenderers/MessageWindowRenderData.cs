/*
 * Holds a message window's text, background and misspelling shapes, and disposes all three groups.
 * Any of the groups may be null.
 */
using System.Collections.Generic;
using System.Linq;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class MessageWindowRenderData : AtomRenderData
	{
		#region Properties

		public IEnumerable<IDrawShape> Text { get; set; }
		public List<IDrawShape> Background { get; set; }
		public List<IDrawShape> Misspellings { get; set; }

		#endregion

		#region Methods

		public override void Dispose()
		{
			// Text is only an IEnumerable, so it needs a foreach instead of List.ForEach. Null is
			// read as empty.
			foreach (IDrawShape shape in Text ?? Enumerable.Empty<IDrawShape>())
			{
				shape.Dispose();
			}

			Background?.ForEach(x => x.Dispose());
			Misspellings?.ForEach(x => x.Dispose());
		}

		#endregion
	}
}
