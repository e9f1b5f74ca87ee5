/*
 * Holds a numeric range and an optional enum name that constrain a variable, and copies them and
 * moves them to and from XML. Load reads a type attribute and min, max and enum child elements,
 * then keeps the range non-empty; Save writes the same names back.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
    public class AseVarConstraint
    {
        public const string XmlNode_Root= "cnst";
        public const string	XmlNode_MinValue = "min";
        public const string XmlNode_MaxValue = "max";
        public const string XmlNode_EnumName = "enum";
        public const string XmlAttr_Type = "type";

        /// <summary>
        /// Defaults for new instances, also used when a min or max value fails to parse.
        /// </summary>
        public const int DFLT_MIN_VALUE = 1;
        public const int DFLT_MAX_VALUE = 100;

        public AseVarConstraintType Type;
        public string EnumName;
        public int MinValue = DFLT_MIN_VALUE;
        public int MaxValue = DFLT_MAX_VALUE;

        public AseVarConstraint()
        {
        }
        /// <summary>
        /// Copy constructor; a null source leaves the defaults.
        /// </summary>
        public AseVarConstraint(AseVarConstraint like)
        {
            Copy(like);
        }
        /// <summary>
        /// Copies every field. A null source leaves this instance unchanged.
        /// </summary>
        public void Copy(AseVarConstraint like)
        {
            if (like == null)
            {
                return;
            }
            Type = like.Type;
            EnumName = like.EnumName;
            MinValue = like.MinValue;
            MaxValue = like.MaxValue;
        }
        public AseVarConstraint Clone()
        {
            return new AseVarConstraint(this);
        }

        /// <summary>
        /// Fields whose child element is absent keep their earlier values, and a type that cannot
        /// be parsed becomes None.
        /// </summary>
        public bool Load(XPathNavigator node)
        {
            Type = (AseVarConstraintType)TextConverter.Enum(typeof(AseVarConstraintType), node.GetAttribute(XmlAttr_Type, string.Empty), AseVarConstraintType.None);
            XPathNodeIterator children = node.SelectChildren(XPathNodeType.Element);
            while (children.MoveNext())
            {
                XPathNavigator child = children.Current;
                string xmlNode = child.Name;
                if (string.Equals(xmlNode, XmlNode_MinValue, StringComparison.OrdinalIgnoreCase))
                {
                    MinValue = TextConverter.Int(child.GetAttribute("value", string.Empty), DFLT_MIN_VALUE);
                }
                else if (string.Equals(xmlNode, XmlNode_MaxValue, StringComparison.OrdinalIgnoreCase))
                {
                    MaxValue = TextConverter.Int(child.GetAttribute("value", string.Empty), DFLT_MAX_VALUE);
                }
                else if (string.Equals(xmlNode, XmlNode_EnumName, StringComparison.OrdinalIgnoreCase))
                {
                    EnumName = child.GetAttribute("value", string.Empty);
                }
            }
            // Forces MaxValue above MinValue: a min of 10 with a max of 5 gives a max of 11, and
            // equal values of 7 give a max of 8.
            if (MaxValue <= MinValue)
            {
                MaxValue = MinValue + 1;
            }
            return true;
        }
        /// <summary>
        /// Writes the type as an attribute and each field as a child element through XmlHelper,
        /// using the names Load reads.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            XmlHelper.WriteStartElement(writer, XmlNode_Root, XmlAttr_Type, Type.ToString());
            XmlHelper.WriteValue(writer, XmlNode_MinValue, MinValue.ToString());
            XmlHelper.WriteValue(writer, XmlNode_MaxValue, MaxValue.ToString());
            XmlHelper.WriteValue(writer, XmlNode_EnumName, EnumName);
            writer.WriteEndElement();
        }
    }
}
