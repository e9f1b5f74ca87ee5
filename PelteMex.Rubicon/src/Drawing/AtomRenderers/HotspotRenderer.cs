/*
 * Draws a hotspot only as a gray dotted outline over its client rectangle when the application is
 * not in play mode. In play mode the render data stays empty but still goes through CompleteDraw.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class HotspotRenderer : AtomOpenRenderer<Hotspot>
	{
		#region Fields

		private readonly Hotspot _atom;

		#endregion

		#region Constructor

		public HotspotRenderer(Hotspot atom) : base(atom)
		{
			_atom = atom;
		}

		#endregion

		#region Methods

		protected override void OnDraw(AtomDC dc)
		{
			var renderData = new HotspotRenderData();

			// if in design mode, draw dotted rectangle for the Hotspot
			if (_atom.Mode != ApplicationMode.Play)
			{
				// Any mode other than Play shows the outline, not just Design. The pen is gray and
				// dotted, with width 2.
				renderData.RectShape = new RectDrawShape(_atom.ClientRect, new Pen(Color.Gray, 2, ThemeLineStyle.Dot));
			}

			CompleteDraw(dc, renderData);
		}

		#endregion
	}
}
