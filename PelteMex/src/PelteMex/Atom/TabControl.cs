/*
 * Lays out Tab children as pages. A strip across the top of the client rectangle is cut into equal
 * slots, one for each tab whose TabVisible is set, and every page gets the body below the strip.
 * The active page is the first one whose Visible is set. SetActiveTab makes only the given page
 * visible, OnAddChild makes the first page added visible, and a mouse-up inside a slot activates
 * that slot's page. TabHeight is saved as its own element beside the base atom's element, and the
 * pages are laid out again once loading is done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;

namespace PelteMex.Atom
{
	/// <summary>
	/// Tab pages (its Tab children) under a strip of tabs TabHeight high. One page, the active one,
	/// is shown in the body below the strip; selecting a tab in the strip shows its page.
	/// </summary>
	public class TabControl : AtomOpen
	{
		public new static string XmlNode_Object = "tabControl";
		public const string XmlNode_TabHeight = "tabHeight";

		/// <summary>
		/// Default strip height; Load passes the same 30 to TextConverter.Int as its fallback.
		/// </summary>
		private int _tabHeight = 30;

		public TabControl(MainWindow mainWindow)
			: base(mainWindow)
		{
		}

		public override PelteMex.Themes.ThemeClassType ClassType
		{
			get { return PelteMex.Themes.ThemeClassType.Tab; }
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Tab Control"; }
		}

		public int TabHeight
		{
			get { return _tabHeight; }
			set
			{
				// Negative values become 0, which gives no strip and a body that fills the client
				// area; the pages are laid out again at once.
				_tabHeight = Math.Max(0, value);
				LayoutChildren();
			}
		}

		/// <summary>
		/// The tab pages in order, those whose tab is hidden included.
		/// </summary>
		public List<Tab> TabPageCollection
		{
			get
			{
				List<Tab> tabs = new List<Tab>();
				// Children that are not Tab are skipped, so indexes in this list differ from child
				// indexes.
				foreach (Atom child in Children)
				{
					Tab tab = child as Tab;
					if (tab != null)
					{
						tabs.Add(tab);
					}
				}
				return tabs;
			}
		}

		public Rectangle GetTabRect()
		{
			Rectangle client = ClientRect;
			// The strip never exceeds the client height; with client height 20 and TabHeight 30
			// the strip is 20 high and the body is empty.
			return new Rectangle(client.X, client.Y, client.Width, Math.Min(_tabHeight, client.Height));
		}

		public Rectangle GetBodyRect()
		{
			Rectangle client = ClientRect;
			// The body starts at the strip's bottom, so it uses the clamped strip height.
			return Rectangle.FromLTRB(client.X, GetTabRect().Bottom, client.Right, client.Bottom);
		}

		/// <summary>
		/// The strip split evenly among the tabs that show a tab, in order.
		/// </summary>
		public Rectangle[] GetTabRects()
		{
			// Integer division shares out the remainder, so slots meet without gaps and the last
			// one ends at the strip's right edge. For example, width 100 with 3 tabs gives 0–33,
			// 33–66 and 66–100. With no visible tabs the array is empty.
			List<Tab> tabs = TabPageCollection.FindAll(t => t.TabVisible);
			Rectangle strip = GetTabRect();
			Rectangle[] rects = new Rectangle[tabs.Count];
			for (int i = 0; i < tabs.Count; i++)
			{
				int left = strip.X + strip.Width * i / tabs.Count;
				rects[i] = Rectangle.FromLTRB(left, strip.Y, strip.X + strip.Width * (i + 1) / tabs.Count, strip.Bottom);
			}
			return rects;
		}

		public Tab GetActiveTab()
		{
			// Null when no page is visible.
			return TabPageCollection.Find(t => t.Visible);
		}

		public int GetActiveTabIndex()
		{
			// The index counts only the tabs shown in the strip; it is -1 when no page is active
			// or the active page's tab is hidden.
			return TabPageCollection.FindAll(t => t.TabVisible).IndexOf(GetActiveTab());
		}

		/// <summary>
		/// Shows tab's page and hides the others.
		/// </summary>
		public void SetActiveTab(Tab tab)
		{
			foreach (Tab page in TabPageCollection)
			{
				// Passing null, or a tab that is not a child, hides every page.
				page.Visible = page == tab;
			}
			Invalidate();
		}

		protected override void OnAddChild(Atom newChild)
		{
			// Only the first page added while none is visible is shown; later pages keep whatever
			// Visible value they arrived with.
			if (newChild is Tab && GetActiveTab() == null)
			{
				newChild.Visible = true;
			}
		}

		/// <summary>
		/// Gives every page the body and its tab's place in the strip.
		/// </summary>
		public override void LayoutChildren()
		{
			Rectangle body = GetBodyRect();
			List<Tab> shown = TabPageCollection.FindAll(t => t.TabVisible);
			Rectangle[] rects = GetTabRects();
			foreach (Tab tab in TabPageCollection)
			{
				int index = shown.IndexOf(tab);
				// shown and rects come from the same TabVisible filter in the same order, so index
				// i in one matches index i in the other. Pages with hidden tabs get an empty
				// TabRect.
				tab.TabRect = index < 0 ? Rectangle.Empty : rects[index];
				if (tab.BoundingBox != body)
				{
					tab.BoundingBox = body;
				}
			}
			// The base layout runs after every page has its bounding box.
			base.LayoutChildren();
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			Rectangle[] rects = GetTabRects();
			List<Tab> shown = TabPageCollection.FindAll(t => t.TabVisible);
			for (int i = 0; i < rects.Length; i++)
			{
				if (rects[i].Contains(e.X, e.Y))
				{
					// The first slot holding the point wins; a click outside every slot changes
					// nothing.
					SetActiveTab(shown[i]);
					return;
				}
			}
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				// Element names are matched ignoring case, and other elements are skipped.
				if (string.Equals(child.Name, XmlNode_TabHeight, StringComparison.OrdinalIgnoreCase))
				{
					// The field is set directly, so no layout runs until all elements have been
					// read.
					_tabHeight = TextConverter.Int(child.GetAttribute(XmlAttr_Value, string.Empty), 30);
				}
				else if (string.Equals(child.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					base.Load(child, bDisplay);
				}
			}
			// Layout runs once at the end, so the order of tabHeight and the base element in the
			// file does not matter.
			LayoutChildren();
			return true;
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlNode_Name, Name);
			// tabHeight is written before the base element, but Load accepts either order.
			WriteXmlValue(writer, XmlNode_TabHeight, _tabHeight.ToString());
			base.Save(writer);
			writer.WriteEndElement();
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			TabControl source = sourceAtom as TabControl;
			if (source != null)
			{
				// Only the strip height is added to what the base copies; the field is set
				// directly, so no layout runs here. A source of another type leaves this control's
				// height unchanged.
				_tabHeight = source._tabHeight;
			}
		}
	}
}
