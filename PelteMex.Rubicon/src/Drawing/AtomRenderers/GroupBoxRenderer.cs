/*
 * Collects a group box's drawing into one render data object: design grid lines when the helper
 * asks for them, its client rectangle, a themed border and themed header text, then passes it to
 * CompleteDraw.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class GroupBoxRenderer : AtomOpenRenderer<GroupBox>
	{
		#region Fields

		private readonly GroupBox _atom;

		#endregion

		#region Constructor

		public GroupBoxRenderer(GroupBox atom) : base(atom)
		{
			_atom = atom;
		}

		#endregion

		#region Methods

		protected override void OnDraw(AtomDC dc)
		{
			var renderData = new GroupBoxRenderData();

			if (AtomOpenHelper.ShouldDrawGridLines(_atom, dc))
			{
				renderData.GridLines = AtomOpenHelper.DrawGridLines(_atom);
			}

			renderData.ClientRect = _atom.ClientRect;
			renderData.HeaderBorder = ThemePropHelperRenderer.Draw(_atom.ThemePropHelper, _atom.LocalRect, _atom.Disabled ? ControlState.Disabled : ControlState.Normal);

			// The font theme property is converted to pixels before DrawText lays out the header.
			// The border and the text use the same state, disabled or normal, taken from the
			// Disabled flag.
			ThemeProp fontPropMap = ThemeFontHelper.ConvertThemePropFontToPixels(_atom.ThemePropHelper);

			renderData.HeaderText = ThemePropHelperRenderer.DrawText(_atom.ThemePropHelper, _atom.LocalRect, fontPropMap, _atom.Disabled ? ControlState.Disabled : ControlState.Normal, _atom.Text);

			CompleteDraw(dc, renderData);
		}

		#endregion
	}
}
