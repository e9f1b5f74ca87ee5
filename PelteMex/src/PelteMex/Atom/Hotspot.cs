namespace PelteMex.Atom
{
	/// <summary>
	/// An invisible button over part of a page (a picture's area, say): selecting it runs its script.
	/// </summary>
	public class Hotspot : Button
	{
		public new static string XmlNode_Object = "hotspot";

		public Hotspot(MainWindow mainWindow)
			: base(mainWindow)
		{
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Hotspot"; }
		}

		public override void Save(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlNode_Name, Name);
			base.Save(writer);
			writer.WriteEndElement();
		}

		public override bool Load(System.Xml.XPath.XPathNavigator node, bool bDisplay)
		{
			System.Xml.XPath.XPathNavigator child = node.SelectSingleNode(base.XmlNode_ObjectProp);
			return child != null && base.Load(child, bDisplay);
		}
	}
}
