/*
 * Holds the inputs for saving a page, creating a new page and querying a symbol, all as plain
 * settable properties.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Core;

namespace PelteMex.AppManager
{
	public class SavePageData
	{
		public SavePageData()
		{
			// Both IDs start at -1 rather than the int default of zero.
			OverPageID = -1;
			ProjectID = -1;
		}
		public string PageName { get; set; }
		public bool OverWrite { get; set; }
		public int OverPageID { get; set; }
		public bool IsTemplate { get; set; }
		public string[] TagList { get; set; }
		public int ProjectID { get; set; }
	}

	public class NewPageData
	{
		public string PageName { get; set; }
		public string LikePage { get; set; }
		public Size Size { get; set; }

		public void Clear()
		{
			PageName = null;
			LikePage = null;
			// Resets Size to an empty 0 by 0 size.
			Size = new Size();
		}
	}

	public class QuerySymbolData
	{
		public SymbolReference SymbolRef { get; set; }
	}
}
