/*
 * Covers model pieces that work without a window. These are hot-key lookup by key, modifiers,
 * mouse button or system button; AtomMatrix composition, inversion and rectangle mapping; and
 * point hit testing on a freeform outline. The last test covers the bounded undo history, which
 * disposes each item it drops.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Core;
using Xunit;

namespace Embedded.Tests.PelteMexAtoms
{
	public class AtomModelBaseTests
	{
		[Fact]
		public void HotKeyMatchesItsKeyWhateverExtraModifiersAreHeld()
		{
			var list = new HotKeyList();
			list.Add(Keys.F2, Keys.None, SysButton.ScanSelect1);
			list.Add(Keys.F3, Keys.Control, SysButton.ScanSelect2);

			// F2 was added with no modifiers, yet F2 with Shift held still finds it, both from a
			// KeyEventArgs and from key plus modifiers.
			Assert.Equal(SysButton.ScanSelect1, list.Find(new KeyEventArgs(Keys.F2 | Keys.Shift, Keys.F2, Keys.Shift, (int)Keys.F2, false, false, true)).SysBtn);
			Assert.Equal(SysButton.ScanSelect2, list.Find(Keys.F3, Keys.Control | Keys.Shift).SysBtn);
			// The reverse fails: F3 was added with Control, so plain F3 finds nothing.
			Assert.Null(list.Find(Keys.F3, Keys.None));
			Assert.Equal(Keys.F3, list.Find(SysButton.ScanSelect2).KeyCode);
		}

		[Fact]
		public void HotKeyOnAMouseButtonMatchesOnlyWithoutModifiers()
		{
			var list = new HotKeyList();
			list.Add(Keys.RButton, Keys.None, SysButton.ScanSelect1);
			list.Add(Keys.MButton, Keys.Shift, SysButton.ScanSelect2);

			Assert.Equal(SysButton.ScanSelect1, list.Find(new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0)).SysBtn);
			// Middle was added with Shift, and a mouse event carries no modifiers, so nothing is
			// found.
			Assert.Null(list.Find(new MouseEventArgs(MouseButtons.Middle, 1, 0, 0, 0)));
		}

		[Fact]
		public void ScreenMatrixMapsALocalPointAndItsInverseMapsItBack()
		{
			// An atom at (100, 50), scaled twice and turned a quarter about its centre, as Atom builds it.
			var matrix = new AtomMatrix();
			matrix.Scale(2, 2, AtomMatrixOrder.Append);
			matrix.RotateAt(90, new PointF(20, 10), AtomMatrixOrder.Append);
			matrix.Translate(100, 50, AtomMatrixOrder.Append);

			var points = new[] { new Point(10, 0) };
			// Traced: (10, 0) scaled is (20, 0); relative to the centre (20, 10) that is (0, -10),
			// which the quarter turn takes to (10, 0), giving (30, 10); the shift by 100, 50 ends
			// at (130, 60).
			matrix.TransformPoints(points);
			Assert.Equal(new Point(130, 60), points[0]);

			// Cloning first leaves the forward matrix as it was; the inverse maps (130, 60) back
			// to (10, 0).
			AtomMatrix inverse = matrix.Clone();
			inverse.Invert();
			inverse.TransformPoints(points);
			Assert.Equal(new Point(10, 0), points[0]);
		}

		[Fact]
		public void ParentTransformAppendedAfterTheLocalOneMovesTheBounds()
		{
			var screen = new AtomMatrix();
			screen.Translate(5, 5, AtomMatrixOrder.Append);
			var parent = new AtomMatrix();
			parent.Translate(100, 0, AtomMatrixOrder.Append);
			// Appending the parent applies it after the local 5, 5 shift, so the rectangle's
			// corner lands at 105, 5 and its 10 by 20 size is kept.
			screen.Multiply(parent, AtomMatrixOrder.Append);

			RectangleF rect = screen.TransformRect(new RectangleF(0, 0, 10, 20));
			Assert.Equal(new RectangleF(105, 5, 10, 20), rect);
		}

		[Fact]
		public void FreeformOutlineHitsInsideOnlyAfterNormalizing()
		{
			var outline = new VertexArray();
			outline.SetArray(new List<VertexArrayItem>
			{
				new VertexArrayItem(50, 50, AtomPathPointType.Start),
				new VertexArrayItem(150, 50, AtomPathPointType.Line),
				new VertexArrayItem(50, 150, AtomPathPointType.Line | AtomPathPointType.Close),
			});
			// The assertions fit an outline moved to start at its own top left: (10, 10) lies in
			// the triangle with corners 0,0, 100,0 and 0,100, while 90 + 90 passes 100 and falls
			// outside.
			outline.Normalize();

			Assert.True(outline.Contains(new PointF(10, 10)));
			Assert.False(outline.Contains(new PointF(90, 90)));
		}

		/// <summary>
		/// A history item that records when the stack disposes it.
		/// </summary>
		private class Step : HistoryStackItem
		{
			public bool Disposed;
			public Step(string name) : base(name) { }
			public override void Dispose() { Disposed = true; }
		}

		[Fact]
		public void HistoryDropsWhatIsAheadOnAddAndTheOldestPastItsSize()
		{
			// Room for three; after a, b, c and two Backs the current item is a, with b and c
			// ahead of it.
			var history = new HistoryStack(3);
			var a = new Step("a");
			var b = new Step("b");
			history.Add(a);
			history.Add(b);
			history.Add(new Step("c"));
			history.Back();
			history.Back();
			Assert.Equal("a", history.CurrentItem.Name);
			Assert.Equal(new[] { "b", "c" }, System.Array.ConvertAll(history.ForwardItemList(), i => i.Name));

			// Adding d while on a drops b and c, which were ahead, and disposes them; the stack
			// then holds a, d.
			history.Add(new Step("d"));
			Assert.False(history.CanGoForward());
			Assert.True(b.Disposed);

			history.Add(new Step("e"));
			history.Add(new Step("f"));
			// e and f would make four, so the oldest, a, is disposed; the back list runs nearest
			// first, e then d, with f current.
			Assert.True(a.Disposed);
			Assert.Equal(new[] { "e", "d" }, System.Array.ConvertAll(history.BackItemList(), i => i.Name));
		}
	}
}
