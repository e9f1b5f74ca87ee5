using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using PelteMex.Core;

namespace PelteMex.Atom
{
	/// <summary>
	/// A straight line across its bounding box, from the top-left to the bottom-right corner, or from
	/// the bottom-left to the top-right when it rises. Its color, width and style are the border's.
	/// </summary>
	public class Line : AtomClosed
	{
		public new static string XmlNode_Object = "line";
		public const string XmlNode_Rising = "rising";

		public Line(MainWindow mainWindow)
			: base(mainWindow)
		{
		}

		public override PelteMex.Themes.ThemeClassType ClassType
		{
			get { return PelteMex.Themes.ThemeClassType.Line; }
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Line"; }
		}

		public bool Rising { get; set; }

		/// <summary>
		/// The line's ends in local coordinates, the lower (left) one first.
		/// </summary>
		public void EndPoints(ref Point lowerPoint, ref Point upperPoint)
		{
			Rectangle rect = LocalRect;
			lowerPoint = Rising ? new Point(rect.Left, rect.Bottom) : new Point(rect.Left, rect.Top);
			upperPoint = Rising ? new Point(rect.Right, rect.Top) : new Point(rect.Right, rect.Bottom);
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				if (string.Equals(child.Name, XmlNode_Rising, StringComparison.OrdinalIgnoreCase))
				{
					Rising = TextConverter.Bool(child.GetAttribute(XmlAttr_Value, string.Empty), false);
				}
				else if (string.Equals(child.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					base.Load(child, bDisplay);
				}
			}
			return true;
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlNode_Name, Name);
			WriteXmlValue(writer, XmlNode_Rising, Rising.ToString());
			base.Save(writer);
			writer.WriteEndElement();
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			Line source = sourceAtom as Line;
			if (source != null)
			{
				Rising = source.Rising;
			}
		}
	}
}
