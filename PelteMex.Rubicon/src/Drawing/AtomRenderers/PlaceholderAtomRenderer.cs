/*
 * Draws a placeholder atom as its client rectangle, filled ghost white, with a gray dash-dot
 * border of width 2, and hands it to CompleteDraw.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class PlaceholderAtomRenderer : AtomOpenRenderer<PlaceholderAtom>
	{
		#region Fields

		private readonly PlaceholderAtom _atom;

		#endregion

		#region Constructor

		public PlaceholderAtomRenderer(PlaceholderAtom atom) : base(atom)
		{
			_atom = atom;
		}

		#endregion

		#region Methods

		protected override void OnDraw(AtomDC dc)
		{
			// draw a rectangle with a dashed border
			var renderData = new PlaceholderAtomRenderData();
			// Unlike the hotspot outline, this shape has no mode check, so the placeholder shows
			// in play mode too.
			renderData.RectShape = new RectDrawShape(_atom.ClientRect, new Pen(Color.Gray, 2, ThemeLineStyle.DashDot), new Brush(Color.GhostWhite));
			CompleteDraw(dc, renderData);
		}

		#endregion
	}
}
