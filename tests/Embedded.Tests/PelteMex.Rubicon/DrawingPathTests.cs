/*
 * Tests that DrawingPath figures come out of ShapeDrawer as SVG path text, that a theme shape with
 * no rounding is drawn as a single rectangle, and how AtomDC works out a clip and whether anything
 * needs redrawing. SvgPaths draws a path into a fresh ShapeDrawer and returns the path text of
 * each PathDrawShape in the order emitted. The clip test stacks parent and child transforms
 * through SetClientSpace and saves and restores the parent state with GetState and SetState.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using Xunit;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace Embedded.Tests.PelteMexRubiconDrawing
{
	public class DrawingPathTests
	{
		/// <summary>
		/// Draws with a black pen and a white brush and keeps only path shapes, in the order the
		/// drawer produced them.
		/// </summary>
		private static string[] SvgPaths(DrawingPath path)
		{
			var drawer = new ShapeDrawer();
			drawer.DrawPath(path, new Pen(Color.Black), new Brush(Color.White));
			return drawer.GetShapeData().OfType<PathDrawShape>().Select(s => s.Path).ToArray();
		}

		[Fact]
		public void AFigureBecomesSvgPathTextWithADotDecimalInAnyCulture()
		{
			var culture = CultureInfo.CurrentCulture;
			// German formatting writes decimals with a comma, so this checks that 0.5 is still
			// written with a dot; the previous culture is put back in finally.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var path = new DrawingPath();
				path.StartFigure();
				// A quarter of the ellipse in 0,0,100,50: from its right point down to its bottom.
				path.AddArc(0, 0, 100, 50, 0, 90);
				path.AddLine(50, 50, 0.5f, 50);
				path.CloseFigure();

				// Radii are half the box, 50 and 25; a 90-degree sweep gives large-arc 0 and a
				// positive sweep gives sweep flag 1; the line then runs from (50, 50) to (0.5, 50)
				// and Z closes the figure.
				Assert.Equal(new[] { "M 100 25 A50 25 0 0 1 50 50 L 50 50 0.5 50 Z" }, SvgPaths(path));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ArcFlagsFollowTheSizeAndDirectionOfTheSweep()
		{
			var wide = new DrawingPath();
			// A 270-degree sweep is more than half a turn, so the large-arc flag is 1 and the
			// sweep flag is 1; a -90-degree sweep gives 0 and 0.
			wide.AddArc(0, 0, 20, 20, 0, 270);
			var backwards = new DrawingPath();
			backwards.AddArc(0, 0, 20, 20, 0, -90);

			Assert.Contains("A10 10 0 1 1 ", SvgPaths(wide)[0]);
			Assert.Contains("A10 10 0 0 0 ", SvgPaths(backwards)[0]);
		}

		[Fact]
		public void EachFigureAndEachAddedPathIsAShapeOfItsOwn()
		{
			var inner = new DrawingPath();
			inner.AddLine(1, 1, 2, 2);
			var path = new DrawingPath();
			path.StartFigure();
			path.AddLine(0, 0, 10, 0);
			path.CloseFigure();
			path.StartFigure();
			path.AddLine(0, 5, 10, 5);
			path.AddPath(inner);
			path.CloseFigure();

			// The closed first figure comes first, then the added path as its own unclosed shape,
			// and the second figure only when it is closed, after the added path.
			Assert.Equal(new[] { "M 0 0 10 0 Z", "M 1 1 2 2 ", "M 0 5 10 5 Z" }, SvgPaths(path));
		}

		[Fact]
		public void AnUnroundedThemeShapeIsDrawnAsOneRectangle()
		{
			var drawer = new ShapeDrawer();
			// A radius of 0 gives one rectangle with the brush as its fill.
			ThemeHelper.DrawShape(drawer, new Rectangle(2, 3, 40, 20), 0, new Brush(Color.Red), new Pen(Color.Blue));

			var rect = Assert.IsType<RectDrawShape>(Assert.Single(drawer.GetShapeData()));
			// Cast to RectangleF so the float rectangle is compared to the expected value.
			Assert.Equal(new RectangleF(2, 3, 40, 20), (RectangleF)rect.Rect);
			Assert.Equal(Color.Red, rect.Fill.Color);
		}

		[Fact]
		public void TheClipFollowsScaleAndRotationAndDecidesWhatIsRedrawn()
		{
			// The invalid area for this cycle is 150..160 by 0..10 on screen.
			var dc = new AtomDC(null);
			dc.StartNewRenderCycle(new Rectangle(150, 0, 10, 10));

			// A parent at x 100, drawn twice as large: it covers 100..200 by 0..40 on screen.
			var parent = new AtomMatrix();
			parent.Scale(2, 2, AtomMatrixOrder.Append);
			parent.Translate(100, 0, AtomMatrixOrder.Append);
			// The parent's screen area, 100..200 by 0..40, overlaps the invalid area, so it is
			// visible and marked invalidated.
			Assert.True(dc.SetClientSpace(parent, new Size(50, 20)));
			Assert.True(dc.IsInvalidated());
			// Saved so each later check starts again from the parent's transform and clip.
			AtomDcState parentState = dc.GetState();

			// A 10 by 30 child turned a quarter clockwise and moved 20 right lies at -10..20 by
			// 0..10 in the parent, so on screen it is clipped to 100..140, left of the invalid area.
			var child = new AtomMatrix();
			child.RotateAt(90, PointF.Empty, AtomMatrixOrder.Append);
			child.Translate(20, 0, AtomMatrixOrder.Append);
			Assert.True(dc.SetClientSpace(child, new Size(10, 30)));
			// In the parent the child spans x -10..20, which becomes 80..140 on screen at scale 2;
			// clipped to the parent's left edge this leaves 100..140, and y 0..10 becomes 0..20.
			Assert.Equal(RectangleF.FromLTRB(100, 0, 140, 20), dc.GetState().Clip);
			// 100..140 ends before 150, so nothing in the invalid area is covered.
			Assert.False(dc.IsInvalidated());

			// Outside the parent nothing is left to draw.
			dc.SetState(parentState);
			var outside = new AtomMatrix();
			outside.Translate(60, 0, AtomMatrixOrder.Append);
			// At x 60 the child starts past the parent's width of 50, so SetClientSpace answers
			// false.
			Assert.False(dc.SetClientSpace(outside, new Size(10, 10)));

			dc.SetState(parentState);
			// Restoring the saved parent state also restores its invalidated result.
			Assert.True(dc.IsInvalidated());
		}
	}
}
