/*
 * Turns positioned items into a row by column grid. BuildGridModel keeps the items that qualify,
 * sorts them top to bottom and then left to right, and passes the first one to
 * FindWithinThresholdRowCol, which places the rows one at a time and numbers the columns by X
 * within each row. The result array is sized by the highest indices, and cells with no item stay
 * null. CenteringBin and CenteringItem group items under one parent and track the union of their
 * boxes and their count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
	public class OpHelpers
	{
		/// <summary>
		/// Keeps only items in the given bin; at least one must match, because scanItemList[0] is
		/// read.
		/// </summary>
		static public GridModelItem[,] BuildGridModel(List<CenteringItem> items, CenteringBin bin)
		{
			List<GridModelItem> scanItemList = new List<GridModelItem>();

			foreach (CenteringItem item in items)
			{
				if (item.Bin == bin)
					scanItemList.Add(new GridModelItem(-1,-1,item));
			}
			scanItemList.Sort(SortTLBR);

			// After sorting, the first item is the top-most, left-most one, and it seeds row 0.
			FindWithinThresholdRowCol(scanItemList, scanItemList[0], 0);

			int iMaxRows = GetMaxRows(scanItemList);
			int iMaxCols = GetMaxCols(scanItemList);

			GridModelItem[,] buttonEntryModel = new GridModelItem[iMaxRows,iMaxCols];

			foreach (GridModelItem b in scanItemList)
				buttonEntryModel[b.RowIndex,b.ColIndex] = b;

			return buttonEntryModel;
		}

		/// <summary>
		/// Same layout for raw atoms, skipping locked ones unless allowLocked is true.
		/// </summary>
		static public GridModelItem[,] BuildGridModel(List<Atom.Atom> items, bool allowLocked)
		{
			List<GridModelItem> scanItemList = new List<GridModelItem>();

			foreach (Atom.Atom item in items)
			{
				if (allowLocked || !item.Locked)
					scanItemList.Add(new GridModelItem(-1, -1, new CenteringItem(item)));
			}
			scanItemList.Sort(SortTLBR);

			FindWithinThresholdRowCol(scanItemList, scanItemList[0], 0);

			int iMaxRows = GetMaxRows(scanItemList);
			int iMaxCols = GetMaxCols(scanItemList);

			GridModelItem[,] buttonEntryModel = new GridModelItem[iMaxRows, iMaxCols];

			foreach (GridModelItem b in scanItemList)
				buttonEntryModel[b.RowIndex, b.ColIndex] = b;

			return buttonEntryModel;
		}
		/// <summary>
		/// Orders by Y, then by X when Y is equal: boxes at (40,20) and (10,50) sort with (40,20)
		/// first, since 20 &lt; 50.
		/// </summary>
		static private int SortTLBR(GridModelItem item1, GridModelItem item2)
		{
			int iX1 = item1.Item.BoundingBox.X;
			int iY1 = item1.Item.BoundingBox.Y;

			int iX2 = item2.Item.BoundingBox.X;
			int iY2 = item2.Item.BoundingBox.Y;

			int iDiffY = iY1 - iY2;

			if (iDiffY != 0)
				return iDiffY;

			return iX1 - iX2;
		}

		static private int GetMaxRows(List<GridModelItem> scanItemList)
		{
			int maxIdx = -1;

			foreach (GridModelItem b in scanItemList)
			{
				if (b.RowIndex > maxIdx)
					maxIdx = b.RowIndex;
			}
			return maxIdx + 1; // convert zero based to count
		}

		static private int GetMaxCols(List<GridModelItem> scanItemList)
		{
			int maxIdx = -1;

			foreach (GridModelItem b in scanItemList)
			{
				if (b.ColIndex > maxIdx)
					maxIdx = b.ColIndex;
			}
			return maxIdx + 1; // convert zero based to count
		}

		/// <summary>
		/// The row band runs from 5% to 95% of the seed's height: a seed at Y=100 with Height=40
		/// gives threshTop 102 and threshBottom 138.
		/// </summary>
		static protected float _rangeStart = 0.05f;  // number matched foreground to threshold line
		static protected float _rangeEnd = 0.95f;	// number matched foreground to threshold line

		/// <summary>
		/// The seed gets the row number, and every unplaced item (RowIndex -1) that overlaps the
		/// band joins it. Two passes then send some members back to -1, the rest get columns, and
		/// the first item still unplaced seeds the next row through recursion.
		/// </summary>
		static private void FindWithinThresholdRowCol(List<GridModelItem> scanItemList, GridModelItem item, int row)
		{
			if (item == null || scanItemList == null) return;

			item.RowIndex = row;

			int startY = item.Item.BoundingBox.Y;
			int height = item.Item.BoundingBox.Height;

			int threshTop = (int)(startY + height * _rangeStart);
			int threshBottom = (int)(startY + height * _rangeEnd);

			RectangleF threshRect;
			RectangleF scanRectOrig;
			RectangleF intersectRect;
			foreach (GridModelItem curItem in scanItemList)
			{
				if (curItem.RowIndex == -1)
				{
					scanRectOrig = curItem.Item.BoundingBox;
					
					// The band keeps the candidate's own X and width, so only vertical overlap
					// counts: an item spanning Y 130 to 170 overlaps 130 to 138 and joins, while
					// one starting at 138 meets the band with zero height, which is empty.
					threshRect = new RectangleF(scanRectOrig.X, threshTop, scanRectOrig.Width, threshBottom - threshTop);
					intersectRect = RectangleF.Intersect(scanRectOrig, threshRect);
					if (!intersectRect.IsEmpty)
						curItem.RowIndex = row;
				}
			}

			// dont let items below the curRowItem be in this row! 
			for (int scanItemIdx = 0; scanItemIdx < scanItemList.Count; scanItemIdx ++)
			{
				// A member whose top is at or below another member's bottom leaves the row: with
				// the band at 102 to 138, a member spanning Y 104 to 112 evicts one starting at Y
				// 120.
				GridModelItem scanItem = scanItemList[scanItemIdx];

				if (scanItem.RowIndex == row)
				{
					for (int cmpItemIdx = 0; cmpItemIdx < scanItemList.Count; cmpItemIdx ++)
					{
						GridModelItem cmpItem = scanItemList[cmpItemIdx];
						if (cmpItem.RowIndex == row && cmpItem != scanItem)
						{
							Rectangle scanRect = scanItem.Item.BoundingBox;
							Rectangle cmpRect = cmpItem.Item.BoundingBox;
							if (cmpRect.Y >= scanRect.Y + scanRect.Height)
							{
								cmpItem.RowIndex = -1;
							}
						}
					}
				}
			}

			// remove items that are contained within other items in the row
			for (int scanItemIdx = 0; scanItemIdx < scanItemList.Count; scanItemIdx ++)
			{
				// A member wholly inside another member's box leaves the row and is placed in a
				// later row.
				GridModelItem scanItem = scanItemList[scanItemIdx];

				if (scanItem.RowIndex == row)
				{
					for (int cmpItemIdx = 0; cmpItemIdx < scanItemList.Count; cmpItemIdx ++)
					{
						GridModelItem cmpItem = scanItemList[cmpItemIdx];
						if (cmpItem.RowIndex == row && cmpItem != scanItem)
						{
							Rectangle scanRect = scanItem.Item.BoundingBox;
							Rectangle cmpRect = cmpItem.Item.BoundingBox;
							if (scanRect.Contains(cmpRect))
								cmpItem.RowIndex = -1;
						}
					}
				}
			}

			List<GridModelItem> rowColItemList = new List<GridModelItem>();
			foreach (GridModelItem scanItem in scanItemList)
			{
				if (scanItem.RowIndex == row)
				{
					rowColItemList.Add(scanItem);
				}
			}

			// now for the remaining items, find the col index
			if (rowColItemList.Count > 0)
			{
				// Members are ordered by X and numbered 0, 1, 2 from the left, so shorter rows
				// leave null cells at their right.
				rowColItemList.Sort(delegate(GridModelItem item1, GridModelItem item2)
					{
						int iX1 = item1.Item.BoundingBox.X;
						int iX2 = item2.Item.BoundingBox.X;

						int diff = iX1 - iX2;
						return diff;
					});

				for (int lcv = 0; lcv < rowColItemList.Count; lcv ++)
				{
					rowColItemList[lcv].ColIndex = lcv;
				}
			}

			foreach (GridModelItem scanItem2 in scanItemList)
			{
				// Only the first unplaced item in sorted order is used; the return means each row
				// starts exactly one recursive call.
				if (scanItem2.RowIndex == -1)
				{
					FindWithinThresholdRowCol(scanItemList, scanItem2, row + 1);  // find all that fit in the next row
					return;
				}
			}
		}
	}

	public class GridModelItem
	{
		public int RowIndex
		{
			get;
			set;
		}
		public int ColIndex
		{
			get;
			set;
		}
		public CenteringItem Item
		{
			get;
			set;
		}

		public GridModelItem()
		{
		}

		public GridModelItem(int rowIdx, int colIdx, CenteringItem inputItem)
		{
			RowIndex = rowIdx;
			ColIndex = colIdx;
			Item = inputItem;
		}
	}

	public class CenteringBin
	{
		public AtomOpen Parent;
		public Rectangle ClientRect;
		public Rectangle ExtentsRect;
		public int Count = 0;

		/// <summary>
		/// Takes the client rectangle of the child's parent, or of the main window when there is no
		/// parent; ExtentsRect starts empty and grows through CenteringItem.SetBin.
		/// </summary>
		public CenteringBin(Atom.Atom child)
		{
			Parent = child.Parent;
			if (Parent != null)
				this.ClientRect = Parent.ClientRect;
			else 
				this.ClientRect = child.MainWindow.ClientRect;
		}
	}

	public class CenteringItem
	{
		public Atom.Atom Atom;
		public CenteringBin Bin;
		public Rectangle BoundingBox;
		//*********************************
		public CenteringItem (Atom.Atom atom)
		{
			this.Atom = atom;
			this.Bin = null;
			// Rectangle is a struct, so this is a copy taken now, and later moves of the atom do
			// not change it.
			this.BoundingBox = this.Atom.BoundingBox;
		}
		//*********************************
		public void SetBin(CenteringBin bin)
		{
			// The first item in a bin sets ExtentsRect to its box, and later items widen it by
			// union: (0,0,10,10) then (20,0,10,10) gives (0,0,30,10). Each call adds one to Count,
			// and a previous bin is not reduced.
			this.Bin = bin;
			if (Bin != null)
			{
				if (Bin.ExtentsRect.IsEmpty)
					Bin.ExtentsRect = BoundingBox;
				else
					Bin.ExtentsRect = Rectangle.Union(Bin.ExtentsRect,BoundingBox);
				Bin.Count += 1;
			}
		}
	}

	//##################################################################
	// ScriptAtomPrinter factory
	//##################################################################

	static public class ScriptAtomPrinterFactory
	{
		/// <summary>
		/// Null until Register is called, and Create invokes it, so Register must come first; a
		/// later Register replaces the creator.
		/// </summary>
		static System.Func<IScriptAtomPrinter> Creator;
		//*********************************
		static public void Register(System.Func<IScriptAtomPrinter> creator)
		{
				Creator = creator;
		}
		//*********************************
		static public IScriptAtomPrinter Create()
		{			
				return Creator();
		}
	}
}
