using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Atom
{
	/// <summary>
	/// An invisible freeform button: an outlined area of a page that runs its script when selected.
	/// </summary>
	public class FreeformHotspot : FreeformButton
	{
		public new static string XmlNode_Object = "freeformHotspot";

		public FreeformHotspot(MainWindow mainWindow)
			: base(mainWindow)
		{
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Freeform Hotspot"; }
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlNode_Name, Name);
			base.Save(writer);
			writer.WriteEndElement();
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			XPathNavigator child = node.SelectSingleNode(base.XmlNode_ObjectProp);
			return child != null && base.Load(child, bDisplay);
		}
	}
}
