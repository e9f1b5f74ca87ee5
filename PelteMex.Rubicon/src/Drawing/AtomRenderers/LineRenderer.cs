/*
 * Builds a single line shape between the atom's two end points, using its themed border color,
 * width and style.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Drawing.Themes;
using PelteMex.Themes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Line Draw()
	/// </summary>
	public class LineRenderer : AtomRendererBase<Line>
	{
		#region Fields

		private readonly Line _atom;

		#endregion

		#region Constructor

		public LineRenderer(Line atom) : base(atom)
		{
			_atom = atom;
		}

		#endregion

		#region Methods

		protected override void OnDraw(AtomDC dc)
		{
			Point lowerPoint = new Point();
			Point upperPoint = new Point();
			// EndPoints fills both points through ref parameters, so they start as empty points.
			_atom.EndPoints(ref lowerPoint, ref upperPoint);
			// A border color that converts to null falls back to black before the state
			// adjustment. A disabled line therefore still has a base color to adjust.
			Color color = ThemePropConverter.Convert(_atom.BorderColor) ?? Color.Black;
			color = IThemeHelper.StateColor(color, _atom.Enabled ? ControlState.Normal : ControlState.Disabled);
			float lineWidth = ThemePropConverter.Convert(_atom.BorderWidth);

			var lineRenderData = new LineRenderData
			{
				Line = new LineDrawShape(lowerPoint, upperPoint, new Pen(color, lineWidth, ThemePropConverter.Convert<ThemeLineStyle>(_atom.BorderStyle)))
			};

			CompleteDraw(dc, lineRenderData);
		}

		#endregion
	}
}
