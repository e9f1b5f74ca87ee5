using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Core
{
    /// <summary>
    /// The small XML pieces the savers share: an indented UTF-8 writer, value elements
    /// (&lt;name value="..."/&gt;), CDATA elements, and the test for a gzip-compressed file.
    /// </summary>
    public static class XmlHelper
    {
        private static XmlWriterSettings CreateSettings()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.Indent = true;
            return settings;
        }

        /// <summary>
        /// Null when the stream cannot be written.
        /// </summary>
        public static XmlWriter CreateWriter(Stream stream)
        {
            try
            {
                return XmlWriter.Create(stream, CreateSettings());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Null when the file cannot be created.
        /// </summary>
        public static XmlWriter CreateWriter(string fileName)
        {
            try
            {
                return XmlWriter.Create(fileName, CreateSettings());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens the file for reading when it starts with the gzip signature; a plain (or missing)
        /// file gives null.
        /// </summary>
        public static FileStream GetCompressedFileStream(string fileName)
        {
            FileStream stream;
            try
            {
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception)
            {
                return null;
            }

            if (stream.ReadByte() == 0x1F && stream.ReadByte() == 0x8B)
            {
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }

            stream.Close();
            return null;
        }

        /// <summary>
        /// Starts an element with attributes given as name, value pairs.
        /// </summary>
        public static void WriteStartElement(XmlWriter writer, string name, params string[] attrs)
        {
            writer.WriteStartElement(name);
            for (int i = 0; i + 1 < attrs.Length; i += 2)
            {
                if (attrs[i + 1] != null)
                    writer.WriteAttributeString(attrs[i], attrs[i + 1]);
            }
        }

        /// <summary>
        /// Writes &lt;name value="..."/&gt;; a null value writes the element with no attribute.
        /// </summary>
        public static void WriteValue(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            if (value != null)
                writer.WriteAttributeString("value", value);
            writer.WriteEndElement();
        }

        public static void WriteCData(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            if (!string.IsNullOrEmpty(value))
                writer.WriteCData(value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The element's text (its CDATA), or defaultValue when it has none.
        /// </summary>
        public static string ReadCData(XPathNavigator node, string defaultValue)
        {
            string value = node.Value;
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
