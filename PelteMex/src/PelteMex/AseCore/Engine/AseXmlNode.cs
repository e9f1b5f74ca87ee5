/*
 * Wraps an XmlNode as a script value that goes to and from text as outer XML. Save writes
 * ToString's output, and Load parses text into a new document and keeps its root element.
 */
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// An XML node as a script value; it prints and saves as its outer XML.
	/// </summary>
	public class AseXmlNode : AseType
	{
		public XmlNode _node;

		public AseXmlNode()
		{
		}

		public AseXmlNode(XmlNode node)
		{
			_node = node;
		}

		[ActionAttr(true)]
		public override string ToString()
		{
			return (_node != null) ? _node.OuterXml : "";
		}

		[ActionAttr(true)]
		public override AseType Clone()
		{
			// The clone shares the same node instead of copying the XML, so a change made through
			// either wrapper shows in both.
			return new AseXmlNode(_node);
		}

		[ActionAttr(true)]
		public override bool Load(XPathNavigator node, string valStr)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(valStr);
			_node = doc.DocumentElement;
			return true;
		}

		[ActionAttr(true)]
		public override bool Save(XmlWriter writer, out string valStr, ref string className)
		{
			valStr = ToString();
			return true;
		}
	}
}
