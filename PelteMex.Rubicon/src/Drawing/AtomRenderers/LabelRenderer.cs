/*
 * Turns a label into text shapes. A blank label in design mode shows a translated placeholder laid
 * out over its local rectangle, while any other label draws its own text lines with its current
 * highlights. SuppressDraw only marks the render data invisible: the shapes are still built and
 * the data always reaches CompleteDraw.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Common.NetStandard.RubiconInterface;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Label Draw()
	/// </summary>
	internal class LabelRenderer : AtomRendererBase<Label>
	{
		#region Fields

		private readonly Label _atom;

		#endregion

		#region Constructor

		public LabelRenderer(Label atom) : base(atom)
		{
			_atom = atom;
		}

		#endregion

		#region Methods

		protected override void OnDraw(AtomDC dc)
		{
			var renderData = new LabelRenderData();

			if (_atom.SuppressDraw)
			{
				renderData.Visible = false;
			}

			Rectangle localRect = _atom.LocalRect;

			if (_atom.IsBlank() && _atom.Mode == ApplicationMode.Design)
			{
				// draw default placeholder label
				string text = TranslationService.Instance.Translate(new TranslatableString("editor.atoms.label.placeholder", "Label"));
				// The placeholder is laid out with the label's own text style and its horizontal
				// and vertical justification, so it lines up where real text would appear.
				var textContent = new TextContent(_atom, text, localRect.Width, localRect.Height, _atom.GetTextFormattingStyle(),
					new ParaFormatting(0f, 0f, _atom.HorzJust, 0), _atom.VertJust, false, false);
				renderData.Shapes = textContent.Draw(dc, localRect, textContent.GetFirstLine(), textContent.GetLastLine(), new List<TextHighlightRange>());
			}
			else
			{
				// draw real label
				// select entire label if in PlayMode and _showSelectedText is set
				if (_atom.ShowSelectedText)
				{
					// Clearing first leaves the whole-text selection as the only highlight, so it
					// is rebuilt on every draw instead of piling up.
					_atom.ClearHighlights();
					_atom.AddToHighlights(_atom.TextContent.StartPositionOf(), _atom.TextContent.EndPositionOf(), TTSRangeHighlightType.Selection, Color.Transparent);
				}
				renderData.Shapes = _atom.TextContent.Draw(
					dc: dc,
					x: localRect.X,
					y: localRect.Y,
					startLine: _atom.StartLine,
					endLine: _atom.EndLine,
					highlights: _atom.Highlights?.ToList());
			}

			CompleteDraw(dc, renderData);
		}

		#endregion
	}
}
