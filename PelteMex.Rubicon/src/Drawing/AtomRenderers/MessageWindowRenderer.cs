/*
 * Renders a message window and relays its symbol-window events. Each draw collects themed
 * background shapes, then adds either a translated title (design mode with no edit mode) or the
 * live text with highlights and red squiggles under misspellings. It then passes everything to
 * CompleteDraw. The constructor turns the atom's show and hide symbol-window events into commands
 * sent through the main window host.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Common.NetStandard.RubiconInterface;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.Drawing.Themes;
using PelteMex.Themes;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class MessageWindowRenderer : AtomOpenRenderer<MessageWindow>
	{
		#region Fields

		private readonly MessageWindow _atom;
		protected string _titleText;

		#endregion

		#region Constructor

		public MessageWindowRenderer(MessageWindow atom) : base(atom)
		{
			_atom = atom;
			// The title is translated once, when the renderer is constructed, not on every draw.
			_titleText = TranslationService.Instance.Translate(new TranslatableString("editor.atoms.messageWindow.designModeTitle", "Message Window"));
			_atom.ShowSymbolWindow += ShowSymbolWindow;
			_atom.HideSymbolWindow += HideSymbolWindow;
		}

		#endregion

		#region Methods

		protected override void OnDraw(AtomDC dc)
		{
			var renderData = new MessageWindowRenderData();

			// Background
			DrawBackground(dc, renderData);

			// draw design mode title
			if (_atom.Mode == ApplicationMode.Design && _atom.EditMode == MessageWindowEditMode.None)
			{
				DrawDesignMode(dc, renderData);
			}
			else
			{
				DrawPlayMode(dc, renderData);
			}

			CompleteDraw(dc, renderData);
		}

		private void DrawBackground(AtomDC dc, MessageWindowRenderData renderData)
		{
			if (_atom.ThemePropHelper != null)
			{
				renderData.Background = ThemePropHelperRenderer.Draw(_atom.ThemePropHelper, _atom.LocalRect,
					_atom.Enabled ? ControlState.Normal : ControlState.Disabled);
			}
		}

		private void DrawDesignMode(AtomDC dc, MessageWindowRenderData renderData)
		{
			// The title color contrasts with the background: a background brightness below 0.5
			// gives yellow text, and anything else gives dark red.
			Color color = _atom.BgColor.CurVal.GetBrightness() < 0.5 ? Color.Yellow : Color.DarkRed;
			var format = new TextFormatting(_atom.GetTextFormattingStyle().FontDescr, color, Color.Transparent);
			var textContent = new TextContent(_atom, _titleText, _atom.LocalRect.Width, _atom.LocalRect.Height, format, new ParaFormatting(0, 0, _atom.HorzJust, 0), _atom.VertJust, false, false);

			renderData.Text = DrawText(dc, textContent.GetFirstLine(), textContent.GetLastLine(), new List<TextHighlightRange>());
		}

		private void DrawPlayMode(AtomDC dc, MessageWindowRenderData renderData)
		{
			// Lines are drawn from StartLine to the last visible line GetLastVisibleLine finds
			// from it, so only the scrolled-in part is drawn.
			TextLine lastLine = _atom.TextContent.GetLastVisibleLine(_atom.StartLine, true);

			// Highlights are passed only while the window has focus or ForceHighlight is set.
			// Otherwise null goes down and the text is drawn without them.
			List<TextHighlightRange> highlights = _atom.HasFocus || _atom.ForceHighlight ? _atom.Highlights?.ToList() : null;
			renderData.Text = DrawText(dc, _atom.StartLine, lastLine, highlights);
			DrawMisspellings(dc, renderData);
		}

		private IEnumerable<IDrawShape> DrawText(AtomDC dc, TextLine startLine, TextLine lastLine, List<TextHighlightRange> highlights)
		{
			Rectangle clientRect = _atom.ClientRect;
			// Shifting the client rect left by ContentXOffset scrolls the text horizontally. For
			// example, X 10 with an offset of 30 draws from -20.
			clientRect.X -= _atom.ContentXOffset;

			return _atom.TextContent.Draw(dc, clientRect, startLine, lastLine, highlights);
		}

		private void DrawMisspellings(AtomDC dc, MessageWindowRenderData renderData)
		{
			var drawer = new ShapeDrawer();
			float x = 0, y = 0, right = 0, botY = 0;

			// loop through all misspelling's region lines
			foreach (TextRange misspelling in _atom.Misspellings)
			{
				// Only ranges whose returned y equals botY, a single-line region, are underlined.
				if (misspelling.GetXYs(_atom, out x, out y, out right, out botY) && y == botY)
				{
					var pen = new Pen(Color.Red, 1);

					// draw red squiggly line across the bottom of the region
					for (; x < right; x += 4)
					{
						drawer.DrawLine(x, y, x + 2, y + 2, pen);
						drawer.DrawLine(x + 2, y + 2, x + 4, y, pen);
					}
				}
			}

			renderData.Misspellings = drawer.GetShapeData();
		}

		private void ShowSymbolWindow(object sender, SymbolWindowEventArgs e)
		{
			SendSymbolWindowCommand(e.atomId, e.smartSym);
		}

		private void HideSymbolWindow(object sender, SymbolWindowEventArgs e)
		{
			SendSymbolWindowCommand(e.atomId, null);
		}

		private void SendSymbolWindowCommand(string atomId, SmartSym smartSym)
		{
			// A null symbol yields a null image, which tells the hide case apart from the show
			// case.
			var cmd = new ShowSymbolWindowCommand(atomId, GetSymbolWindowDrawData(smartSym));

			// If the host is not a MainWindowHost or has no command service, the command is built
			// and dropped. The send is not awaited.
			if (_atom.MainWindow.MainWindowHost is MainWindowHost mainWindowHost)
			{
				mainWindowHost.AtomCommandService?.SendCommandAsync(cmd);
			}
		}

		private ImageDrawShape GetSymbolWindowDrawData(SmartSym smartSym)
		{
			if (smartSym == null)
			{
				return null;
			}

			var smartSymDrawData = SmartSymAtomHelper.GetImageDrawShape(smartSym, null);

			// The image rect is set to the symbol's bounding box after the helper builds the shape
			// without a drawing context.
			smartSymDrawData.Rect = smartSym.BoundingBox;

			return smartSymDrawData;
		}

		#endregion
	}
}
