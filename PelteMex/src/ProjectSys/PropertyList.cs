/*
 * A string-to-string dictionary that can be saved to and loaded from two formats. The binary form
 * is a version byte, a 16-bit count, then each key and value as length-prefixed strings. The XML
 * form is a "properties" element with a version attribute and one "prop" element per entry,
 * holding name and value attributes.
 */
#region Using Directives

using System.Collections.Generic;
using System.Xml.XPath;
using System.IO;
using System.Xml;

#endregion

namespace ProjectSys
{
    public class PropertyList : Dictionary<string, string>, System.ICloneable
    {
        public PropertyList()
        {
        }

        public PropertyList(BinaryReader reader)
        {
            Load(reader);
        }

        public const string XmlNode_PropertyGroup = "properties";
        private const string XmlNode_Property = "prop";
        private const string XmlAttr_Version = "version";
        private const string XmlAttr_Name = "name";
        private const string XmlAttr_Value = "value";

        private const byte _currentVersion = 1;

        public void Load(BinaryReader reader)
        {
            Clear();
            // The version byte is read and discarded so that the count which follows lines up.
            reader.ReadByte();

            // The count is read as Int16 to match the short that Save writes.
            int count = reader.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                string key;
                string value;
                if ((key = reader.ReadString()) == null)
                    break;

                if ((value = reader.ReadString()) == null)
                    break;

                // Add throws on a duplicate key, so a stream with a repeated key fails partway,
                // keeping the entries read before it.
                Add(key, value);
            }
        }

        public void Load(XPathNavigator node)
        {
            Clear();
            // The navigator must be on the "properties" element itself. Its version attribute is
            // not read, and child elements with other names are skipped. A missing name or value
            // attribute reads as an empty string.
            XPathNodeIterator propertyNodes = node.SelectChildren(XPathNodeType.Element);
            while (propertyNodes.MoveNext())
            {
                if (string.Equals(propertyNodes.Current.Name, XmlNode_Property, System.StringComparison.Ordinal))
                    Add(propertyNodes.Current.GetAttribute(XmlAttr_Name, string.Empty), propertyNodes.Current.GetAttribute(XmlAttr_Value, string.Empty));
            }
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(_currentVersion);
            writer.Write((short)Count);

            foreach (KeyValuePair<string, string> kv in this)
            {
                writer.Write(kv.Key);
                writer.Write(kv.Value);
            }
        }

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_PropertyGroup);
            writer.WriteAttributeString(XmlAttr_Version, _currentVersion.ToString());
            foreach (KeyValuePair<string, string> kv in this)
            {
                writer.WriteStartElement(XmlNode_Property);
                writer.WriteAttributeString(XmlAttr_Name, kv.Key);
                writer.WriteAttributeString(XmlAttr_Value, kv.Value);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public PropertyList Clone()
        {
            // Keys and values are strings, so copying the entries is enough to make the new list
            // independent of this one.
            var list = new PropertyList();
            foreach (var keyValuePair in this)
            {
                list.Add(keyValuePair.Key, keyValuePair.Value);
            }
            return list;
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }
    }
}
