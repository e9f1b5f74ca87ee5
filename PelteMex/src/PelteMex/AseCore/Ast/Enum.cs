/*
 * Defines a named list of allowed values, each pairing a value text with optional localized
 * display text, and moves the list to and from XML. Every add goes through Validate, which strips
 * double-quote characters and drops values left empty. Load reads item elements with a CDATA value
 * and a localized-text attribute, and Save writes the same shape plus an item count.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
    public class AseEnumLocalizedValuePair 
    {
        public string ValueText { get; set; }

        private string _mLocalizedText = string.Empty;
        /// <summary>
        /// Falls back to ValueText when no localized text is set, so a read never returns an empty
        /// localized text while a value exists.
        /// </summary>
        public string LocalizedText 
        {
            get 
            {
                return string.IsNullOrEmpty(_mLocalizedText) ? ValueText : _mLocalizedText;
            }
            set 
            {
                _mLocalizedText = value;
            }
        }

        public AseEnumLocalizedValuePair(string valueText, string localizedText) 
        {
            ValueText = valueText;
            LocalizedText = localizedText;
        }
    }

    public class AseEnum : List<AseEnumLocalizedValuePair>
    {
        public const string XmlNode_Root = "enum";
        public const string XmlNode_Item = "item";
        public const string XmlAttr_Name = "name";
        public const string XmlAttr_Count = "count";
        public const string XmlAttr_LocalizedItem = "localizedItemText";

        public string Name; 

        public AseEnum()
        {
        }

        /// <summary>
        /// The new list holds the same pair objects as like, not copies. A null source gives an
        /// unnamed empty list.
        /// </summary>
        public AseEnum(AseEnum like)
        {
            if (like == null)
            {
                return;
            }
            Name = like.Name;
            //copy list
            SetList(like);
        }

        public AseEnum(string name, List<AseEnumLocalizedValuePair> itemList)
        {
            Name = name;
            SetList(itemList);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Clears first, so a null list empties this enum.
        /// </summary>
        public void SetList(List<AseEnumLocalizedValuePair> itemList)
        {
            this.Clear();
            if (itemList == null)
            {
                return;
            }

            foreach (var item in itemList)
            {
                Add(item);
            }

        }

        /// <summary>
        /// Hides List.Add so that every add made here is validated. It rewrites item.ValueText in
        /// place and skips the item when the value is null, empty or nothing but quotes. Adds made
        /// through a List&lt;AseEnumLocalizedValuePair&gt; reference bypass this check.
        /// </summary>
        public new void Add(AseEnumLocalizedValuePair item)
        {
            item.ValueText = Validate(item.ValueText);
            if (string.IsNullOrEmpty(item.ValueText))
            {
                return;
            }
            base.Add(item);
        }

        public void Add(string valueText, string localizedText) 
        {
            Add(new AseEnumLocalizedValuePair(valueText, localizedText));
        }

        public AseEnum Clone()
        {
            return new AseEnum(this);
        }

        /// <summary>
        /// Always returns true. Items with an empty value are skipped, and the localized attribute
        /// is read in the item's own namespace.
        /// </summary>
        public bool Load(XPathNavigator node)
        {
            Name = node.GetAttribute(XmlAttr_Name, string.Empty);
            Clear();
            XPathNodeIterator children = node.SelectChildren(XPathNodeType.Element);
            while (children.MoveNext())
            {
                XPathNavigator child = children.Current;
                if (string.Equals(child.Name, XmlNode_Item, StringComparison.OrdinalIgnoreCase))
                {
                    string value = XmlHelper.ReadCData(child, string.Empty);
                    
					string localizedText = child.GetAttribute(XmlAttr_LocalizedItem, child.NamespaceURI);
					
                    if (!string.IsNullOrEmpty(value))
                    {
                      	Add(value, localizedText);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Writes LocalizedText, which falls back to the value text. A loaded item without
        /// localized text is therefore saved with its value repeated in that attribute.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            XmlHelper.WriteStartElement(writer, XmlNode_Root, XmlAttr_Name, Name, XmlAttr_Count, this.Count.ToString());
            foreach (var pair in this)
            {
                XmlHelper.WriteStartElement(writer, XmlNode_Item, XmlAttr_LocalizedItem, pair.LocalizedText);
                writer.WriteCData(pair.ValueText);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Removes every double-quote character: "Red" in quotes becomes Red, say "hi" becomes say
        /// hi, and a string made only of quotes becomes null.
        /// </summary>
        public string Validate(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            //strip out quotes and spaces
            if (str.Contains("\""))
            {
                string[] pieces = str.Split(new char[] { '"' }, StringSplitOptions.RemoveEmptyEntries);
                if ((pieces == null) || (pieces.Length == 0))
                {
                    return null;
                }
                str = string.Join("", pieces);
            }
            return str;
        }
    }
}
