/*
 * Loads from an XPath-navigable XML node and saves through an XmlWriter.
 */
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Interfaces;

public interface IExportable
{
    void Load(IXPathNavigable node);
    void Save(XmlWriter xmlWriter);
}
