using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Page background, image and grid lines, plus an optional modal backdrop placed by Z order.
	/// </summary>
	public class PageRenderData : AtomRenderData
	{
		public AtomBackgroundImageRenderData BackgroundImage { get; set; }
		public List<IDrawShape> Background { get; set; }
		public List<IDrawShape> GridLines { get; set; }

		/// <summary>
		/// Non-null if a color should be drawn over everything, e.g. for sips.
		/// </summary>
		public Color? ModalBackdropColor { get; set; }

		/// <summary>
		/// Needed for the renderer. Will be replaced by ZOrder once moved to PainterRenderListBuilder.
		/// </summary>
		public int ModalBackdropZOrder { get; set; }

		public override void Dispose()
		{
			BackgroundImage?.Dispose();
			Background?.ForEach(x => x.Dispose());
			GridLines?.ForEach(x => x.Dispose());
		}
	}
}
