/*
 * Saves and loads a childless atom as an atomClosed element that carries a version and the atom's
 * name, with the base atom's values nested inside it.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Atom
{
	/// <summary>
	/// An atom without children. Its XML wraps the base atom's values in an atomClosed element.
	/// </summary>
	public abstract class AtomClosed : Atom
	{
		public new static string XmlNode_Object = "atomClosed";

		private const string _currentVersion = "1.0";

		protected AtomClosed(MainWindow mainWindow)
			: base(mainWindow)
		{
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			// The base values are read only from the nested element; when that element is missing,
			// Load returns false and reads nothing.
			XPathNavigator atomNode = node.SelectSingleNode(Atom.XmlNode_Object);
			return atomNode != null && base.Load(atomNode, bDisplay);
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlAttr_Version, _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			base.Save(writer);
			writer.WriteEndElement();
		}
	}
}
