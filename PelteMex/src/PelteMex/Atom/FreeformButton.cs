/*
 * Implements a button whose hit area is a polygon of vertices in local coordinates. It falls back
 * to the base rectangle when it has fewer than three vertices. Load gathers vertex elements into a
 * list and installs them once. Save writes each vertex as an element before the nested base
 * element. CopyOrClone rebuilds the vertex list item by item, so a copy shares no vertex objects
 * with its source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Core;

namespace PelteMex.Atom
{
	/// <summary>
	/// A button shaped by an outline of points in its local space: only points inside the outline
	/// hit it. Without an outline it is a plain rectangular button.
	/// </summary>
	public class FreeformButton : Button
	{
		public new static string XmlNode_Object = "freeformButton";
		public const string XmlNode_Vertex = "vertex";
		public const string XmlAttr_PointType = "type";

		/// <summary>
		/// Never null: SetVerticies replaces a null argument with an empty array.
		/// </summary>
		private VertexArray _vertices = new VertexArray();

		public FreeformButton(MainWindow mainWindow)
			: base(mainWindow)
		{
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Freeform Button"; }
		}

		public VertexArray Verticies
		{
			// Returns the live array, not a copy. Changes made through it do not call Invalidate.
			get { return _vertices; }
		}

		public void SetVerticies(VertexArray vertices)
		{
			_vertices = vertices ?? new VertexArray();
			Invalidate();
		}

		public override bool ContainsLocalPoint(Point point)
		{
			// Fewer than three points enclose no area. So zero, one or two vertices mean the
			// rectangular hit test.
			if (_vertices.Items.Count < 3)
			{
				return base.ContainsLocalPoint(point);
			}
			return _vertices.Contains(point);
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			List<VertexArrayItem> items = new List<VertexArrayItem>();
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				if (string.Equals(child.Name, XmlNode_Vertex, StringComparison.OrdinalIgnoreCase))
				{
					// A missing coordinate falls back to 0 and a missing type falls back to Line,
					// the defaults passed to the converter. Vertices keep document order.
					items.Add(new VertexArrayItem(
						TextConverter.Float(child.GetAttribute(XmlAttr_X, string.Empty), 0),
						TextConverter.Float(child.GetAttribute(XmlAttr_Y, string.Empty), 0),
						(AtomPathPointType)TextConverter.Enum(typeof(AtomPathPointType), child.GetAttribute(XmlAttr_PointType, string.Empty), AtomPathPointType.Line)));
				}
				else if (string.Equals(child.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					base.Load(child, bDisplay);
				}
			}
			// Replaces the vertex set once the loop ends. A node without vertex elements therefore
			// leaves an empty outline, which hit-tests as a rectangle.
			_vertices.SetArray(items);
			return true;
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlNode_Name, Name);
			foreach (VertexArrayItem item in _vertices.Items)
			{
				writer.WriteStartElement(XmlNode_Vertex);
				// Invariant culture keeps the decimal separator a point whatever the user's
				// locale.
				writer.WriteAttributeString(XmlAttr_X, item.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteAttributeString(XmlAttr_Y, item.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteAttributeString(XmlAttr_PointType, item.PointType.ToString());
				writer.WriteEndElement();
			}
			base.Save(writer);
			writer.WriteEndElement();
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			FreeformButton source = sourceAtom as FreeformButton;
			if (source != null)
			{
				List<VertexArrayItem> items = new List<VertexArrayItem>();
				foreach (VertexArrayItem item in source._vertices.Items)
				{
					items.Add(new VertexArrayItem(item.X, item.Y, item.PointType));
				}
				// A fresh array, so later edits to either button's outline do not reach the other.
				_vertices = new VertexArray();
				_vertices.SetArray(items);
			}
		}
	}
}
