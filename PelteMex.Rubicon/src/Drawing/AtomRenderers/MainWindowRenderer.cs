using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Draws the caret bar over the main window when it is visible and the device is not a printer.
	/// </summary>
	public class MainWindowRenderer : AtomOpenRenderer<MainWindow>
	{
		#region Fields

		private readonly MainWindow _atom;
		/// <summary>
		/// Set by ShowCaret and HideCaret; each change invalidates the window so the next draw
		/// picks it up.
		/// </summary>
		private bool _caretVisible;

		#endregion

		#region Constructor

		public MainWindowRenderer(MainWindow atom) : base(atom)
		{
			_atom = atom;
		}

		#endregion

		#region Methods

		protected override void OnDraw(AtomDC dc)
		{
			var renderData = new MainWindowRenderData();

			// draw caret only in non-print devices
			if (_caretVisible && !dc.IsPrintDc)
			{
				renderData.CaretRect = GetCaretDrawData();
			}

			CompleteDraw(dc, renderData);
		}

		//************************************************************************
		// Method:		ShowCaret
		// Description:	Shows the cursor.  This cursor is a thin, blinking bar only.
		//						It does not indicate the current (or previous) focus.
		//
		// Parameters: atom - pointer to atom, unused.
		//
		// Returns:	True.
		//************************************************************************
		public override bool ShowCaret(PelteMex.Atom.Atom atom)
		{
			_caretVisible = true;
			_atom.Invalidate();

			return true;
		}

		//************************************************************************
		// Method:		HideCaret
		// Description:	Hides the caret.
		//
		// Parameters: atom - pointer to atom, unused.
		//
		// Returns:	True.
		//************************************************************************
		public override bool HideCaret(PelteMex.Atom.Atom atom)
		{
			_caretVisible = false;
			_atom.Invalidate();

			return true;
		}

		/// <summary>
		/// Returns null when nothing has focus, so no caret shape is drawn.
		/// </summary>
		private RectDrawShape GetCaretDrawData()
		{
			if (_atom.Focus == null)
			{
				return null;
			}

			// White caret on a dark non-empty focus background (brightness 0.5 or less), black
			// otherwise, so it contrasts; an empty color gives black.
			Color caretColor = !_atom.Focus.BgColor.CurVal.IsEmpty && !(_atom.Focus.BgColor.CurVal.GetBrightness() > 0.5)
				? Color.White
				: Color.Black;

			return new RectDrawShape(_atom.CaretRect, new Brush(caretColor));
		}

		#endregion

		#region Nested Types

		public class MainWindowRenderData : AtomRenderData
		{
			public RectDrawShape CaretRect { get; set; }
		}

		#endregion
	}
}
