using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using PelteMex.Core;

namespace PelteMex.Atom
{
	/// <summary>
	/// An atom that holds other atoms. The children are kept in z-order (last on top), are laid out
	/// by LayoutType in the client rectangle, and are saved inside this atom's XML, each in its own
	/// dynamic wrapper so that it loads back as its own class.
	/// </summary>
	public abstract class AtomOpen : Atom
	{
		public new static string XmlNode_Object = "atomOpen";
		public const string XmlNode_LayoutType = "layoutType";
		public const string XmlNode_GridRows = "gridRows";
		public const string XmlNode_GridColumns = "gridColumns";
		public const string XmlNode_GridLines = "gridLines";

		private const string _currentVersion = "1.0";

		protected List<Atom> _children = new List<Atom>();
		private AtomLayoutType _layoutType;
		private int _gridRows = 1;
		private int _gridColumns = 1;
		private bool _inLayout;

		protected AtomOpen(MainWindow mainWindow)
			: base(mainWindow)
		{
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override bool HasChildren
		{
			get { return true; }
		}

		/// <summary>
		/// The children take this atom's theme and pass the change on to theirs.
		/// </summary>
		public override void ParentSubClassIdChanged()
		{
			foreach (Atom child in _children)
			{
				child.Theme = Theme;
				child.ParentSubClassIdChanged();
			}
		}

		public ReadOnlyCollection<Atom> Children
		{
			get { return _children.AsReadOnly(); }
		}

		/// <summary>
		/// The children a renderer draws, in z-order (the last one on top).
		/// </summary>
		public virtual IEnumerable<Atom> ChildrenForDrawing
		{
			get { return Children; }
		}

		/// <summary>
		/// Whether the children are clipped to this atom's theme shape (Fit) or only to its rectangle.
		/// </summary>
		public PelteMex.Themes.ThemeClipContent ClipContent { get; set; } = PelteMex.Themes.ThemeClipContent.Fit;

		/// <summary>
		/// The children hit testing walks, in z-order; the last one is tested first.
		/// </summary>
		public virtual ReadOnlyCollection<Atom> HitTestChildren
		{
			get { return Children; }
		}

		/// <summary>
		/// The size the children take up from the client origin: the furthest right and bottom
		/// edges of their boxes, which a host scrolls across.
		/// </summary>
		public Size GetScrollSize()
		{
			int width = 0, height = 0;
			foreach (Atom child in Children)
			{
				width = Math.Max(width, child.BoundingBox.Right);
				height = Math.Max(height, child.BoundingBox.Bottom);
			}
			return new Size(width, height);
		}

		public AtomLayoutType LayoutType
		{
			get { return _layoutType; }
			set
			{
				_layoutType = value;
				PendLayout();
			}
		}

		public int GridRows
		{
			get { return _gridRows; }
			set
			{
				_gridRows = Math.Max(1, value);
				PendLayout();
			}
		}

		public int GridColumns
		{
			get { return _gridColumns; }
			set
			{
				_gridColumns = Math.Max(1, value);
				PendLayout();
			}
		}

		public AtomOptionVisibility GridLinesVisible { get; set; }

		/// <summary>
		/// Space left between grid cells; the layout leaves none by default.
		/// </summary>
		public int GridMargin { get; set; }

		public int GridColWidth
		{
			get { return ClientRect.Width / _gridColumns; }
		}

		public int GridRowHeight
		{
			get { return ClientRect.Height / _gridRows; }
		}

		public bool IsOptionVisible(AtomOptionVisibility option)
		{
			return option == AtomOptionVisibility.Always || (option == AtomOptionVisibility.DesignOnly && Mode == ApplicationMode.Design);
		}

		/// <summary>
		/// The state a pressable atom draws in: disabled while it is, else pressed or normal.
		/// </summary>
		protected ControlState PressState(bool pressed)
		{
			if (!Enabled)
			{
				return ControlState.Disabled;
			}
			return pressed ? ControlState.Pressed : ControlState.Normal;
		}

		#region Children

		/// <summary>
		/// Puts child on top of the others and makes this its parent.
		/// </summary>
		public void AddChild(Atom child)
		{
			AddChild(child, _children.Count);
		}

		/// <summary>
		/// Puts child at z-order index (clamped to the list) and makes this its parent.
		/// </summary>
		public void AddChild(Atom child, int index)
		{
			if (child == null || _children.Contains(child))
			{
				return;
			}
			_children.Insert(Math.Max(0, Math.Min(index, _children.Count)), child);
			child.Parent = this;
			OnAddChild(child);
			PendLayout();
			child.Invalidate();
		}

		/// <summary>
		/// False when child is not here or OnBeforeRemoveChild keeps it.
		/// </summary>
		public bool RemoveChild(Atom child)
		{
			if (child == null || !_children.Contains(child) || !OnBeforeRemoveChild(child))
			{
				return false;
			}
			child.Invalidate();
			_children.Remove(child);
			child.Parent = null;
			PendLayout();
			return true;
		}

		public void RemoveChildren(bool dispose)
		{
			for (int i = _children.Count - 1; i >= 0; i--)
			{
				Atom child = _children[i];
				if (RemoveChild(child) && dispose)
				{
					child.Dispose();
				}
			}
		}

		protected virtual void OnAddChild(Atom newChild)
		{
		}

		protected virtual bool OnBeforeRemoveChild(Atom childToRemove)
		{
			return true;
		}

		/// <summary>
		/// Puts atom at p, taking it from origParent; false where this container has no insertion points.
		/// </summary>
		public virtual bool InsertAtPos(Atom atom, AtomInsertPos p, AtomOpen origParent)
		{
			return false;
		}

		public int GetZOrderOfChild(Atom child)
		{
			return _children.IndexOf(child);
		}

		/// <summary>
		/// Moves child to zOrder, clamped to the list; 0 is the bottom.
		/// </summary>
		public void SetZOrderOfChild(Atom child, int zOrder)
		{
			if (!_children.Remove(child))
			{
				return;
			}
			zOrder = Math.Max(0, Math.Min(zOrder, _children.Count));
			_children.Insert(zOrder, child);
			child.Invalidate();
		}

		public Atom ChildFind(string name, Type type, bool recurse, bool exactType)
		{
			return ChildFind(name, type, recurse, null, true, exactType);
		}

		/// <summary>
		/// The first child, in z-order after startAfter when given, whose name (if name is given) and
		/// type (exactly, or any subtype) match; recurse searches each child's children before the next child.
		/// </summary>
		public Atom ChildFind(string name, Type type, bool recurse, Atom startAfter, bool includeHidden, bool exactType)
		{
			bool started = startAfter == null;
			foreach (Atom child in _children)
			{
				if (!started)
				{
					started = child == startAfter;
					continue;
				}
				if (!includeHidden && !child.Visible)
				{
					continue;
				}
				bool nameMatch = name == null || string.Equals(child.Name, name, StringComparison.OrdinalIgnoreCase);
				bool typeMatch = type == null || (exactType ? child.GetType() == type : type.IsInstanceOfType(child));
				if (nameMatch && typeMatch)
				{
					return child;
				}
				AtomOpen open = child as AtomOpen;
				if (recurse && open != null)
				{
					Atom found = open.ChildFind(name, type, true, null, includeHidden, exactType);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		#endregion Children

		#region Layout

		protected override void OnUpdateLayout()
		{
			LayoutChildren();
		}

		public override void OnChildTransformChanged(Atom child, AtomTransformType type)
		{
			base.OnChildTransformChanged(child, type);
			if (!_inLayout && _layoutType != AtomLayoutType.FreeForm && (type & (AtomTransformType.Position | AtomTransformType.Size)) != 0)
			{
				PendLayout();
			}
		}

		public override void OnTransformChanged(AtomTransformType type)
		{
			base.OnTransformChanged(type);
			foreach (Atom child in _children)
			{
				child.OnTransformChanged(type);
			}
			if ((type & AtomTransformType.Size) != 0)
			{
				PendLayout();
			}
		}

		/// <summary>
		/// Places the children in the client rectangle: Fill gives each all of it, Grid gives each the
		/// cell at its GridLocation, AutoGrid fills the fewest square-ish cells in z-order, AutoCenter
		/// centers each and AutoCircular puts them round a circle.
		/// FreeForm and the other kinds leave them where they are.
		/// </summary>
		public virtual void LayoutChildren()
		{
			if (_inLayout || _layoutType == AtomLayoutType.FreeForm)
			{
				return;
			}
			_inLayout = true;
			try
			{
				Size client = ClientRect.Size;
				List<Atom> atoms = _children.FindAll(a => !a.IgnoreInLayout);
				int autoColumns = (int)Math.Ceiling(Math.Sqrt(atoms.Count));
				for (int i = 0; i < atoms.Count; i++)
				{
					Atom child = atoms[i];
					Rectangle place;
					switch (_layoutType)
					{
						case AtomLayoutType.Fill:
							place = new Rectangle(Point.Empty, client);
							break;
						case AtomLayoutType.Grid:
							if (child.InHiddenCell)
							{
								continue;
							}
							place = GridCell(child.GridLocation.X, child.GridLocation.Y, _gridColumns, _gridRows, client);
							break;
						case AtomLayoutType.AutoGrid:
							int autoRows = (atoms.Count + autoColumns - 1) / autoColumns;
							place = GridCell(i % autoColumns, i / autoColumns, autoColumns, autoRows, client);
							break;
						case AtomLayoutType.AutoCenter:
							place = new Rectangle(new Point((client.Width - child.Size.Width) / 2, (client.Height - child.Size.Height) / 2), child.Size);
							break;
						case AtomLayoutType.AutoCircular:
							double angle = 2 * Math.PI * i / atoms.Count - Math.PI / 2;
							int rx = (client.Width - child.Size.Width) / 2, ry = (client.Height - child.Size.Height) / 2;
							place = new Rectangle(new Point(rx + (int)Math.Round(rx * Math.Cos(angle)), ry + (int)Math.Round(ry * Math.Sin(angle))), child.Size);
							break;
						default:
							continue;
					}
					if (place != child.BoundingBox)
					{
						child.BoundingBox = place;
					}
				}
			}
			finally
			{
				_inLayout = false;
			}
			Invalidate();
		}

		private static Rectangle GridCell(int column, int row, int columns, int rows, Size client)
		{
			int left = client.Width * column / columns, top = client.Height * row / rows;
			return Rectangle.FromLTRB(left, top, client.Width * (column + 1) / columns, client.Height * (row + 1) / rows);
		}

		/// <summary>
		/// The layout properties a container lists in the property pane.
		/// </summary>
		public IEnumerable<AtomPropertyDef> GetGroupProps()
		{
			yield return new AtomPropertyDef("LayoutType", AtomPropertyType.AtomLayoutType);
			yield return new AtomPropertyDef("GridRows", AtomPropertyType.GridRows);
			yield return new AtomPropertyDef("GridColumns", AtomPropertyType.GridCols);
			yield return new AtomPropertyDef("GridLinesVisible", AtomPropertyType.GridVisible);
		}

		#endregion Layout

		#region Load/Save

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				string value = child.GetAttribute(XmlAttr_Value, string.Empty);
				if (string.Equals(child.Name, Atom.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
				{
					base.Load(child, bDisplay);
				}
				else if (string.Equals(child.Name, keyDynamicWrapper, StringComparison.OrdinalIgnoreCase))
				{
					AddChild(LoadDynamic(MainWindow, child));
				}
				else if (string.Equals(child.Name, XmlNode_LayoutType, StringComparison.OrdinalIgnoreCase))
				{
					_layoutType = (AtomLayoutType)TextConverter.Enum(typeof(AtomLayoutType), value, AtomLayoutType.FreeForm);
				}
				else if (string.Equals(child.Name, XmlNode_GridRows, StringComparison.OrdinalIgnoreCase))
				{
					_gridRows = Math.Max(1, TextConverter.Int(value, 1));
				}
				else if (string.Equals(child.Name, XmlNode_GridColumns, StringComparison.OrdinalIgnoreCase))
				{
					_gridColumns = Math.Max(1, TextConverter.Int(value, 1));
				}
				else if (string.Equals(child.Name, XmlNode_GridLines, StringComparison.OrdinalIgnoreCase))
				{
					GridLinesVisible = (AtomOptionVisibility)TextConverter.Enum(typeof(AtomOptionVisibility), value, AtomOptionVisibility.DesignOnly);
				}
			}
			LayoutChildren();
			return true;
		}

		/// <summary>
		/// Reads an older file's atomClosed element, which holds only the base atom's values.
		/// </summary>
		protected void LoadAtomClosedToAtomOpen(XPathNavigator node, bool bDisplay)
		{
			XPathNavigator atomNode = node.SelectSingleNode(Atom.XmlNode_Object);
			if (atomNode != null)
			{
				base.Load(atomNode, bDisplay);
			}
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlAttr_Version, _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			WriteXmlValue(writer, XmlNode_LayoutType, _layoutType.ToString());
			WriteXmlValue(writer, XmlNode_GridRows, _gridRows.ToString());
			WriteXmlValue(writer, XmlNode_GridColumns, _gridColumns.ToString());
			WriteXmlValue(writer, XmlNode_GridLines, GridLinesVisible.ToString());

			// The atom's own values come before the children, where page meta info reads them.
			base.Save(writer);

			foreach (Atom child in _children)
			{
				if (child.HasCapability(Capability.Saveable))
				{
					child.SaveDynamic(writer);
				}
			}
			writer.WriteEndElement();
		}

		#endregion Load/Save

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			AtomOpen source = sourceAtom as AtomOpen;
			if (source == null)
			{
				return;
			}
			_layoutType = source._layoutType;
			_gridRows = source._gridRows;
			_gridColumns = source._gridColumns;
			GridLinesVisible = source.GridLinesVisible;
			if (fullCopy)
			{
				RemoveChildren(true);
				foreach (Atom child in source._children)
				{
					AddChild(child.NewCopyOrClone(isCopy, true));
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (Atom child in _children.ToArray())
				{
					child.Dispose();
				}
				_children.Clear();
			}
			base.Dispose(disposing);
		}
	}
}
