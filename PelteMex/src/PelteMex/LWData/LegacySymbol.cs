/*
 * Names a symbol by set name and symbol name, with a combined Set::Symbol identifier, and reads
 * and writes that pair in binary and XML form. The binary Maybe helpers use an empty set name to
 * mark an absent symbol, and MaybeGetSize follows the same rule as MaybeSaveSymbol.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Brevity;

namespace PelteMex.LWData
{
	public class LegacySymbol
	{
		public Brevity.PartOfSpeech POS
		{
			get;
			set;
		}

		public System.String SetName
		{
			get;
			set;
		}

		public System.String SymbolName
		{
			get;
			set;
		}

		public string Identifier
		{
			get
			{
				return string.Format("{0}::{1}", SetName, SymbolName);
			}
		}

		public LegacySymbol()
		{
		}

		public LegacySymbol(string set, string sym)
		{
			this.SetName = set;
			this.SymbolName = sym;
		}

		/// <summary>
		/// Splits at the first "::", so "Animals::dog" gives set "Animals" and symbol "dog"; a
		/// string without "::" makes Substring throw.
		/// </summary>
		public LegacySymbol(string symbolIdentifier)
		{
			int i = symbolIdentifier.IndexOf("::");
			SetName = symbolIdentifier.Substring(0, i);
			SymbolName = symbolIdentifier.Substring(i + 2);
		}

		public LegacySymbol(XPathNavigator node)
		{
			Load(node);
		}

		/// <summary>
		/// Copies only the two names; POS is not carried over.
		/// </summary>
		public LegacySymbol Clone()
		{
			LegacySymbol newSym = new LegacySymbol(SetName, SymbolName);
			return newSym;
		}

		/// <summary>
		/// False for a null symbol or a null name; empty names still count as valid.
		/// </summary>
		public static bool IsValid(LegacySymbol sym)
		{
			bool valid = true;
			
			if (sym == null)
			{
				valid = false;
			}
			else if (sym.SetName == null)
			{
				valid = false;
			}
			else if (sym.SymbolName == null)
			{
				valid = false;
			}

			return valid;
		}


		/// <summary>
		/// EndOfStreamException derives from IOException, so truncated data returns false; other
		/// exceptions propagate.
		/// </summary>
		public bool Load(BinaryReader br)
		{
			bool retVal = true;

			try
			{
				SetName = br.ReadString();
				SymbolName = br.ReadString();

			}
			catch (IOException)
			{
				retVal = false;
			}

			return (retVal);
		}

		public bool Save(BinaryWriter bw)
		{
			bool retVal = true;

			try
			{
				bw.Write(SetName);
				bw.Write(SymbolName);

			}
			catch (IOException)
			{
				retVal = false;
			}

			return (retVal);
		}

		public int GetSize()
		{
			return FileObject.GetStringSize(SetName) + FileObject.GetStringSize(SymbolName);
		}

		/// <summary>
		/// Reads the set name first; an empty one, as MaybeSaveSymbol writes for a missing symbol,
		/// ends the read without consuming a symbol name.
		/// </summary>
		public static LegacySymbol MaybeLoadSymbol(BinaryReader br)
		{
			string setName = br.ReadString();

			if (setName == null || setName.Length == 0)
			{
				return null;
			}
			string symbolName = br.ReadString();

			return new LegacySymbol(setName, symbolName);
		}

		public static void MaybeSaveSymbol(BinaryWriter bw, LegacySymbol sym)
		{
			if (sym == null || string.IsNullOrEmpty(sym.SetName))
			{
				bw.Write("");
				return;
			}

			sym.Save(bw);
		}

		public static int MaybeGetSize(LegacySymbol sym)
		{
			if (sym == null || string.IsNullOrEmpty(sym.SetName))
			{
				return FileObject.GetStringSize("");
			}

			return sym.GetSize();
		}



		/// <summary>
		/// Expects the element Save writes, or any node with these children, and reads its setName
		/// and symbolName children; other children are ignored and a missing one leaves that name
		/// unchanged.
		/// </summary>
		public void Load(XPathNavigator node)
		{
			var iterator = node.SelectChildren(XPathNodeType.Element);
			while (iterator.MoveNext())
			{
				if (string.Equals(iterator.Current.Name, "setName"))
				{
					this.SetName = iterator.Current.Value;
				}
				else if (string.Equals(iterator.Current.Name, "symbolName"))
				{
					this.SymbolName = iterator.Current.Value;
				}
			}
		}

		public void Save(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("fillerSymbol");
			xmlWriter.WriteElementString("setName", this.SetName);
			xmlWriter.WriteElementString("symbolName", this.SymbolName);
			xmlWriter.WriteEndElement();
		}
	}
}
