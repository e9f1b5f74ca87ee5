using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Core;

namespace PelteMex.Atom
{
	/// <summary>
	/// An entry of a PageList: a page with its display settings.
	/// </summary>
	public class PageListItem
	{
		/// <summary>
		/// Non-null when added through PageList.Add, which rejects a null page.
		/// </summary>
		public Page Page;
		public bool Modal;
		/// <summary>
		/// Atom to receive focus again once this page closes, unless a later page takes it; may be
		/// null.
		/// </summary>
		public Atom PrevFocus;

		public Point Offset;
		public HorizontalJust HJust;
		public VerticalJust VJust;
		public PageListItem(Page page, bool modal, Atom prevFocus, Point offset, HorizontalJust hJust, VerticalJust vJust)
		{
			this.Page = page;
			this.Modal = modal;
			this.PrevFocus = prevFocus;
			this.Offset = offset;
			this.HJust = hJust;
			this.VJust = vJust;
		}
		/// <summary>
		/// Defaults to a zero offset and centred on both axes.
		/// </summary>
		public PageListItem(Page page, bool modal, Atom prevFocus)
			: this(page, modal, prevFocus, new Point(), HorizontalJust.Center, VerticalJust.Center)
		{
		}
	}

	/// <summary>
	/// A List of PageListItem.
	/// </summary>
	public class PageList : List<PageListItem>
	{
		/// <summary>
		/// Add a page to the list.
		/// </summary>
		/// <param name="page">Reference to an Atom.Page to add.</param>
		/// <param name="modal">Whether the page is modal.</param>
		/// <param name="prevFocus">A reference to an Atom in the list which would previously have had focus (may be null).
		/// If specified, after the current page is closed, the prevFocus Atom will receive focus, if a later page doesn't steal it.</param>
		/// <param name="offset">Offset of the page.</param>
		/// <param name="hJust">Horizontal justification of the page.</param>
		/// <param name="vJust">Vertical justification of the page.</param>
		/// <returns>A reference to the list item added (or null on error).</returns>
		public PageListItem Add(Page page, bool modal, Atom prevFocus, Point offset, HorizontalJust hJust, VerticalJust vJust)
		{
			// A null page is rejected rather than added, so every entry made through this method
			// has a page.
			if (page == null)
			{
				return null;
			}
			Add(new PageListItem(page, modal, prevFocus, offset, hJust, vJust));
			// The item just appended is always the last one, so it is returned by index.
			return this[this.Count - 1];
		}

		/// <summary>
		/// Remove an item from the list.
		/// </summary>
		/// <param name="page">The page to remove.</param>
		/// <returns>true if found and removed.</returns>
		public bool Remove(Page page)
		{
			// Matching is by reference, so an equal but distinct Page object is not found.
			var item = Find(page);
			if (item == null)
				return false;
			// Removes the item object found, that is the first entry holding this page.
			return Remove(item);
		}

		/// <summary>
		/// Determine whether a page is in the list.
		/// </summary>
		/// <param name="page">Reference to an Atom.Page to find.</param>
		/// <returns>true if the page is in the list.</returns>
		public bool Contains(Page page)
		{
			if (Find(page) == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determine whether a page is in the list.
		/// </summary>
		/// <param name="pageID">PageID of the page to find.</param>
		/// <returns>true if the page is in the list.</returns>
		public bool Contains(int pageID)
		{
			if (Find(pageID) == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Find an page in the list.
		/// </summary>
		/// <param name="page">Reference to an Atom.Page to find.</param>
		/// <returns>null if not found, else reference to the matching page list item.</returns>
		public PageListItem Find(Page page)
		{
			for (int i = 0; i < this.Count; i++)
			{
				PageListItem item = this[i];
				// Casting to object forces a reference comparison even if Page overloads ==.
				if ((object)item.Page == (object)page)
				{
					return item;
				}
			}
			return null;
		}
		/// <summary>
		/// Find a page in the list.
		/// </summary>
		/// <param name="pageID">PageID of the page to find.</param>
		/// <returns>null if not found, else reference to the matching page list item.</returns>
		public PageListItem Find(int pageID)
		{
			// Returns the first match; if the same PageId appears twice, later entries are never
			// reached.
			for (int i = 0; i < this.Count; i++)
			{
				PageListItem item = this[i];
				// Entries without a page are skipped instead of failing on the PageId read.
				if (item.Page != null && item.Page.PageId == pageID)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Find a page item in the list.
		/// </summary>
		/// <param name="pageRec">Reference to an Atom.ProjectSys.MpsPage to find.</param>
		/// <returns>null if not found, else reference to the matching page list item.</returns>
		public PageListItem Find(ProjectSys.MpsPage pageRec)
		{
			for (int i = 0; i < this.Count; i++)
			{
				PageListItem item = this[i];
				// Compares the page record by reference; entries with no page are skipped.
				if (item.Page != null && (object)item.Page.PageRecord == (object)pageRec)
				{
					return item;
				}
			}
			return null;
		}
	}
}
