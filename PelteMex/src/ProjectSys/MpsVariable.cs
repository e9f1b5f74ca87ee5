/*
 * Holds one project variable and moves it to and from XML. Save writes a var element with name,
 * type, flags and order as attributes, and each non-null value as a child element; Load reads that
 * same shape back. The current value is written only with SaveToUser, so a load that finds no cur
 * element falls back to Reset, which makes it a copy of the initial value. Each value element
 * carries its own variable-type attribute, from which LoadValue makes the AseVariable before
 * loading it from the element's first child.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseCore.Ast;
using PelteMex.Core;

namespace ProjectSys
{
	/// <summary>
	/// A project variable: its name, type and flags, the value it starts with, and the value it
	/// has now.
	/// </summary>
	public class MpsVariable
	{
		public const string XmlNode_Root = "var";
		private const string XmlNode_Initial = "init";
		private const string XmlNode_Current = "cur";
		private const string XmlAttr_Name = "name";
		private const string XmlAttr_Type = "type";
		private const string XmlAttr_Flags = "flags";
		private const string XmlAttr_Order = "idx";

		public string Name;
		public AseValueType Type;
		public MpsVarFlags Flags;
		public int OrderIndex;
		public AseVariable InitialValue;
		public AseVariable CurrentValue;

		public MpsVariable()
		{
			Type = AseValueType.Text;
		}

		public MpsVariable(string name, AseVariable initialValue, MpsVarFlags flags) : this()
		{
			Name = name;
			InitialValue = initialValue;
			Flags = flags;
		}

		public bool HasFlag(MpsVarFlags flag)
		{
			// True only when every bit of flag is set, so a flag with no bits always gives true.
			return (Flags & flag) == flag;
		}

		/// <summary>
		/// The current value becomes a copy of the initial one, so scripts never change the
		/// initial value.
		/// </summary>
		public void Reset()
		{
			CurrentValue = InitialValue != null ? InitialValue.Clone() : null;
		}

		/// <summary>
		/// The current value is written only for variables kept with the user's data.
		/// </summary>
		public void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Root);
			writer.WriteAttributeString(XmlAttr_Name, Name);
			writer.WriteAttributeString(XmlAttr_Type, Type.ToString());
			// Flags go out as their integer value, which Load reads back through TextConverter.Int
			// with 0 as the default.
			writer.WriteAttributeString(XmlAttr_Flags, ((int)Flags).ToString());
			writer.WriteAttributeString(XmlAttr_Order, OrderIndex.ToString());
			SaveValue(writer, XmlNode_Initial, InitialValue);
			if (HasFlag(MpsVarFlags.SaveToUser))
				SaveValue(writer, XmlNode_Current, CurrentValue);
			writer.WriteEndElement();
		}

		public void Load(XPathNavigator node)
		{
			Name = node.GetAttribute(XmlAttr_Name, string.Empty);
			Type = (AseValueType)TextConverter.Enum(typeof(AseValueType), node.GetAttribute(XmlAttr_Type, string.Empty), AseValueType.Text);
			Flags = (MpsVarFlags)TextConverter.Int(node.GetAttribute(XmlAttr_Flags, string.Empty), 0);
			OrderIndex = TextConverter.Int(node.GetAttribute(XmlAttr_Order, string.Empty), 0);
			foreach (XPathNavigator child in node.SelectChildren(XPathNodeType.Element))
			{
				if (string.Equals(child.Name, XmlNode_Initial, StringComparison.OrdinalIgnoreCase))
					InitialValue = LoadValue(child);
				else if (string.Equals(child.Name, XmlNode_Current, StringComparison.OrdinalIgnoreCase))
					CurrentValue = LoadValue(child);
			}
			// A saved variable without SaveToUser has no cur element, so its current value starts
			// as a copy of the initial one.
			if (CurrentValue == null)
				Reset();
		}

		private static void SaveValue(XmlWriter writer, string nodeName, AseVariable value)
		{
			if (value == null)
				return;
			writer.WriteStartElement(nodeName);
			writer.WriteAttributeString(AseVariable.XmlAttr_Type, value.Type.ToString());
			value.Save(writer);
			writer.WriteEndElement();
		}

		private static AseVariable LoadValue(XPathNavigator node)
		{
			var varType = (AseVarType)TextConverter.Enum(typeof(AseVarType), node.GetAttribute(AseVariable.XmlAttr_Type, string.Empty), AseVarType.Variable);
			AseVariable value = AseVariable.Factory(varType);
			// A clone is moved, so the navigator passed in stays on the element.
			XPathNavigator valueNode = node.Clone();
			if (value != null && valueNode.MoveToFirstChild())
				value.Load(valueNode);
			return value;
		}
	}
}
