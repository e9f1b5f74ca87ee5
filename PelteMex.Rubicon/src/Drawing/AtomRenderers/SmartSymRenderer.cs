/*
 * Produces a smart symbol's image shape only when the symbol is visible and has a symbol
 * reference. Otherwise the empty render data still goes through CompleteDraw.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class SmartSymRenderer : AtomOpenRenderer<SmartSym>
	{
		#region Fields

		private readonly SmartSym _atom;

		#endregion

		#region Constructor

		public SmartSymRenderer(SmartSym atom) : base(atom)
		{
			_atom = atom;
		}

		#endregion

		#region Methods

		protected override void OnDraw(AtomDC dc)
		{
			var renderData = new SmartSymRenderData();

			if (_atom.SymbolVisible && _atom.SymbolRef != null)
			{
				renderData.Image = SmartSymAtomHelper.GetImageDrawShape(_atom, dc);
			}

			CompleteDraw(dc, renderData);
		}

		#endregion
	}
}
