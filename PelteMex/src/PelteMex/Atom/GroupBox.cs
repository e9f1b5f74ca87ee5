/*
 * Stores a group box's header text. It returns that text as the atom's text, replaces it on
 * SetText, and persists it as an optional text element beside the nested base atom element. The
 * grouped atoms themselves are not touched here.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Atom
{
	/// <summary>
	/// A frame with a header text around a group of atoms, which are its children.
	/// </summary>
	public class GroupBox : AtomOpen
	{
		public new static string XmlNode_Object = "groupBox";
		public const string XmlNode_Text = "text";

		public GroupBox(MainWindow mainWindow)
			: base(mainWindow)
		{
		}

		public override PelteMex.Themes.ThemeClassType ClassType
		{
			get { return PelteMex.Themes.ThemeClassType.Groupbox; }
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Group Box"; }
		}

		public string Text { get; set; }

		public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			// Returns the header for every text type and ignores the formatting, code and speech
			// flags. The result may be null.
			return Text;
		}

		public override void SetText(string text, bool isUserText, SymbolateType symbolateType)
		{
			// The user-text flag and symbolate type are ignored. Invalidate redraws the frame with
			// the new header.
			Text = text;
			Invalidate();
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				if (string.Equals(child.Name, XmlNode_Text, StringComparison.OrdinalIgnoreCase))
				{
					// Without a text element, Text keeps its current value. Elements other than
					// text and the base node are skipped.
					Text = child.GetAttribute(XmlAttr_Value, string.Empty);
				}
				else if (string.Equals(child.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					base.Load(child, bDisplay);
				}
			}
			return true;
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlNode_Name, Name);
			// A null header writes no element, so reloading leaves Text unchanged.
			if (Text != null)
			{
				WriteXmlValue(writer, XmlNode_Text, Text);
			}
			base.Save(writer);
			writer.WriteEndElement();
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			GroupBox source = sourceAtom as GroupBox;
			if (source != null)
			{
				Text = source.Text;
			}
		}
	}
}
