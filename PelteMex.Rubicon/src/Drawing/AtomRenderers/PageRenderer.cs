using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Draws a page: modal backdrop marker, grid lines, theme or white background and background
	/// image.
	/// </summary>
	public class PageRenderer : AtomOpenRenderer<Page>
	{
		#region Fields

		private readonly Page _atom;
		private readonly AtomBackgroundImageRenderer _backgroundRenderer = new AtomBackgroundImageRenderer();

		#endregion

		#region Constructor

		public PageRenderer(Page atom) : base(atom)
		{
			_atom = atom;
		}

		#endregion

		#region Methods

		protected override void OnDraw(AtomDC dc)
		{
			var renderData = new PageRenderData();

			// Only the page on top of the modal stack gets a backdrop, so stacked modals do not
			// darken each other twice.
			if (_atom.Modal && ReferenceEquals(_atom, _atom.MainWindow.TopOfModalStack))
			{
				MainWindow.ModalStackItem item = _atom.MainWindow.ModalStack.Peek();
				// A fully transparent overlay color (alpha 0) adds no backdrop.
				if (item.OverlayColor.A > 0)
				{
					// Paint a screen-sized rectangle with OverlayColor between modal pagelet
					// and the page below it (Z-order).
					renderData.ModalBackdropColor = item.OverlayColor;
				}
			}

			if (AtomOpenHelper.ShouldDrawGridLines(_atom, dc))
			{
				renderData.GridLines = AtomOpenHelper.DrawGridLines(_atom);
			}

			// Without a theme the page is plain white and no background image is drawn.
			if (_atom.ThemePropHelper == null)
			{
				renderData.Background = new List<IDrawShape>();
				renderData.Background.Add(new RectDrawShape(_atom.LocalRect, new Brush(Color.White)));
			}
			else
			{
				renderData.Background = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, 0,
					_atom.LocalRect, _atom.Enabled ? ControlState.Normal : ControlState.Disabled);

				if (_atom.BackgroundAtomImage != null && _atom.BackgroundAtomImage.HasStateImage(ControlState.Normal))
				{
					renderData.BackgroundImage = _backgroundRenderer.Draw(_atom, ControlState.Normal, dc);
				}

				// insert a white rectangle at the front of the shape list so it paints under a background image
				if (_atom.ZOrder == 0)
				{
					renderData.Background.Insert(0, new RectDrawShape(_atom.LocalRect, new Brush(Color.White)));
				}
			}

			CompleteDraw(dc, renderData);

			// This runs after CompleteDraw because it reads the Z order assigned there; the page
			// then moves one above the backdrop slot.
			if (renderData.ModalBackdropColor != null)
			{
				// PainterRenderListBuilder needs this in ZOrder, so for the near future it reads 
				// in the painted-out Z index to figure out where to insert a screen-sized modal backdrop 
				renderData.ModalBackdropZOrder = renderData.ZOrder;
				renderData.ZOrder++;
			}
		}

		#endregion
	}
}
