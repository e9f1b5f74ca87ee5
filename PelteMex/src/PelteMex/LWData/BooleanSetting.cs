/*
 * Stores one named boolean user setting and persists it in two forms. LoadValue and SaveValue
 * handle a tokenized text form, and Load and Save handle an XML element.
 */
using PelteMex.Core;
using System;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.LWData
{
  public class BooleanSetting : UserSetting
  {
    public bool SettingValue
    {
      get { return _settingValue; }

      set
      {
        bool oldValue = _settingValue;
        _settingValue = value;
        // Listeners are notified only on an actual change, under the setting's name.
        if (oldValue != _settingValue)
          OnPropertyChanged(_name);
      }
    }

    public const string TokenizerString = "Boolean";
    public const string XmlElementName = "BooleanUserSetting";

    public BooleanSetting(string settingName)
    {
      _name = settingName;
      _settingValue = false;
    }

    public BooleanSetting(IXPathNavigable node)
    {
      Load(node);
    }

    private bool _settingValue;

    public override void LoadValue(Tokenizer tokenizer)
    {
      // Anything other than an atom token yields false. The compare is case-sensitive, so only
      // "true" loads as true.
      if (tokenizer.GetToken() != TokenType.Atom)
      {
        _settingValue = false;
      }
      else
      {
        _settingValue = (tokenizer.Token == "true");
      }
    }

    public override void SaveValue(Tokenizer tokenizer)
    {
      // Writes a comma, a new line and then the pair, e.g. "  Value = true".
      tokenizer.Write(",");
      tokenizer.NewLine();
      tokenizer.Write("  Value" + " = ");
      tokenizer.Write(_settingValue ? "true" : "false");
    }

    public override void SaveType(Tokenizer tokenizer)
    {
      tokenizer.Write(TokenizerString);
    }

    public override void Load(IXPathNavigable node)
    {
      // Expects the BooleanUserSetting element itself and scans its children. The nested
      // UserSetting element is handed to the base class.
      XPathNodeIterator nodeIter = node.CreateNavigator().SelectChildren(XPathNodeType.Element);
      while (nodeIter.MoveNext())
      {
        if (nodeIter.Current.Name.Equals("value", StringComparison.OrdinalIgnoreCase))
        {
          this._settingValue = Convert.ToBoolean(nodeIter.Current.Value);
        }
        else if (nodeIter.Current.Name.Equals(UserSetting.XmlElementName, StringComparison.OrdinalIgnoreCase))
        {
          base.Load(nodeIter.Current);
        }
      }
    }

    public override void Save(XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement(BooleanSetting.XmlElementName);
      // bool.ToString writes "True" or "False", which Convert.ToBoolean in Load reads back.
      xmlWriter.WriteElementString("value", this._settingValue.ToString());
      base.Save(xmlWriter);
      xmlWriter.WriteEndElement();
    }
  }
}
