using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.LWData {
    public class UserSettingException : ApplicationException {
        public int lineNumber;
        public string message;
        public UserSettingException( int lno, string msg ) {
            lineNumber = lno;
            message = msg;
        }
    }

    /// <summary>
    /// Abstract base class for user settings
    /// </summary>
    public abstract class UserSetting : PelteMex.Interfaces.IExportable, INotifyPropertyChanged {
        protected const string XmlElementName = "UserSettingBase";
        // Event to indicate the property has changed, so listeners can be notified
        public event PropertyChangedEventHandler PropertyChanged;

        // Protected because no one should be able to instantiate this class
        protected UserSetting() { }

        protected void OnPropertyChanged(string name) {
            // The handler is copied to a local so that a listener removed after the null check
            // cannot cause a call through null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if ( handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        // Stores the setting name
        protected string _name;
        public string Name { get { return _name; } }

        /// <summary>
        /// Loads the data from the tokenizer
        /// </summary>
        /// <param name="tokenizer"> </param>
        /// <returns> false if error </returns>
        public bool Load(Tokenizer tokenizer) {
            TokenType currentType;

            // Comma means there are modifiers on this setting
            while ((currentType = tokenizer.GetToken()) == TokenType.Comma) {
                // Push the comma token, then get the next one
                if ((currentType = tokenizer.GetToken()) != TokenType.Atom) {
                    // Unrecognized token, return with false
                    return false;
                }

                // Check the type by the atom name
                string atomName = tokenizer.Token;
                if (tokenizer.GetToken() != TokenType.Equals) {
                    // Unrecognized token, return with false
                    return false;
                }
                
                switch (atomName) {
                    case "Value":
                        // The result of LoadValue is not checked. A value of the wrong kind resets
                        // the setting to its default, and parsing goes on.
                        LoadValue(tokenizer);
                        break;
                    default: // Unknown atom token type, skip its value
                        // Exactly one token is consumed as the value of an unrecognised atom.
                        tokenizer.GetToken(); // pop the next token
                        break;
                }

                // Now loop back on the comma we pushed 2 tokens ago
            }

            // Make sure the setting ends with a period (end token)
            return (currentType == TokenType.Period);
        }

        /// <summary>
        /// Saves the data to the tokenizer
        /// </summary>
        /// <param name="tokenizer"> </param>
        public void Save(Tokenizer tokenizer) {
            // Writes, for example, "Retries = Integer,", then "  Value = 5." on the next line,
            // followed by a blank line. The type word comes before any ", Value" modifier.
            tokenizer.Write(_name);
            tokenizer.Write(" = ");
            SaveType(tokenizer);

            SaveValue(tokenizer);

            tokenizer.Write(".");
            tokenizer.NewLine();
            tokenizer.NewLine();
        }

        /// <summary>
        /// Loads the serializable class from XML
        /// </summary>
        /// <param name="node"></param>
        public virtual void Load(IXPathNavigable node) {
            XPathNodeIterator iterator = node.CreateNavigator().SelectChildren(XPathNodeType.Element);
            while (iterator.MoveNext()) {
                // The name is matched case-insensitively and the last "name" child wins. If there
                // is none, _name is left unchanged.
                if (iterator.Current.Name.Equals("name", StringComparison.OrdinalIgnoreCase)) {
                    _name = iterator.Current.Value;
                    continue;
                }
            }
        }

        /// <summary>
        /// Saves the serializable class to XML
        /// </summary>
        /// <param name="xmlWriter"></param>
        public virtual void Save(XmlWriter xmlWriter) {
            // Derived classes nest this element inside their own, and their Load finds it by this
            // element name.
            xmlWriter.WriteStartElement(XmlElementName);
            xmlWriter.WriteElementString("name", _name);
            xmlWriter.WriteEndElement();
        }

        // Abstract methods

        // Load the value for the user setting
        public abstract void LoadValue(Tokenizer tokenizer);

        // Save the value for the user setting
        public abstract void SaveValue(Tokenizer tokenizer);

        // Save the type for the user setting
        public abstract void SaveType(Tokenizer tokenizer);
    }


    /// <summary>
    /// Class for user settings defined in the user settings file.
    /// </summary>
    public class IntegerSetting : UserSetting {
        public const string TokenizerString = "Integer";
        public const string XmlElementName = "IntegerUserSetting";

        // Stores the value of the setting        
        int _settingValue;
        public int SettingValue {
            get { return _settingValue; }
            set {
                int oldValue = _settingValue;
                _settingValue = value;
                // The event fires only on a real change, and the setting name is used as the
                // property name. Loading assigns the field directly, so it raises no event.
                if (oldValue != _settingValue)
                    OnPropertyChanged(_name);
            }
        }

        /// <summary>
        /// Constructor used to create a setting, then load it from the file
        /// </summary>
        /// <param name="settingName"> The name of the setting </param>
        public IntegerSetting(string settingName) {
            _name = settingName;
            // -1 is the value LoadValue also sets when the next token is not a number.
            _settingValue = -1;
        }

        /// <summary>
        /// Constructor used to create a setting, then load it from XML
        /// </summary>
        /// <param name="node"> The XML node holding the setting </param>
        public IntegerSetting(IXPathNavigable node) {
            // If the node has no "value" child, the value stays 0, not -1. If it has no
            // UserSettingBase child, the name stays null.
            Load(node);
        }

        /// <summary>
        /// Load in the value of the user setting
        /// Assumes IntegerUserSetting instance is already initialized,
        /// including the _name member data
        /// </summary>
        /// <param name="tokenizer"> </param>
        public override void LoadValue(Tokenizer tokenizer) {
            if (tokenizer.GetToken() != TokenType.Number) {
                _settingValue = -1;
                return;
            }

            _settingValue = tokenizer.Number;
        }

        /// <summary>
        /// Saves the value of the user setting
        /// </summary>
        /// <param name="tokenizer"> </param>
        public override void SaveValue(Tokenizer tokenizer) {
            // Even if the setting has a value of 0, this value must be valid because it has been loaded
            tokenizer.Write(",");
            tokenizer.NewLine();
            tokenizer.Write("  Value = ");
            // The value is always written, including -1.
            tokenizer.Write(_settingValue);
        }

        /// <summary>
        /// Saves the type of the user setting
        /// </summary>
        /// <param name="tokenizer"> </param>
        public override void SaveType(Tokenizer tokenizer) {
            tokenizer.Write(TokenizerString);
        }

        /// <summary>
        /// Loads the serializable class from XML
        /// </summary>
        /// <param name="node"></param>
        public override void Load(IXPathNavigable node) {
            XPathNodeIterator iterator = node.CreateNavigator().SelectChildren(XPathNodeType.Element);
            while (iterator.MoveNext()) {
                if (iterator.Current.Name.Equals("value", StringComparison.OrdinalIgnoreCase)) {
                    // The text must parse as a 32-bit number. Anything else
                    // throws from Convert.ToInt32 rather than falling back to -1.
                    _settingValue = Convert.ToInt32(iterator.Current.Value);
                    continue;
                }
                if (iterator.Current.Name.Equals(UserSetting.XmlElementName, StringComparison.OrdinalIgnoreCase)) {
                    base.Load(iterator.Current);
                    continue;
                }
            }
        }

        /// <summary>
        /// Saves the serializable class to XML
        /// </summary>
        /// <param name="xmlWriter"></param>
        public override void Save(XmlWriter xmlWriter) {
            xmlWriter.WriteStartElement(XmlElementName);
            xmlWriter.WriteElementString("value", _settingValue.ToString());
            base.Save(xmlWriter);
            xmlWriter.WriteEndElement();
        }
    }


    /// <summary>
    /// Class for the string user settings defined in the user settings file.
    /// </summary>
    public class StringSetting : UserSetting {
        public const string TokenizerString = "String";
        public const string XmlElementName = "StringUserSetting";

        // Stores the Setting        
        string _settingValue;
        public string SettingValue {
            get { return _settingValue; }
            set {
                string oldValue = _settingValue;
                _settingValue = value;
                // String != compares contents, so assigning an equal string raises no event.
                if (oldValue != _settingValue)
                    OnPropertyChanged(_name);
            }
        }

        /// <summary>
        /// Constructor used to create a setting, then load it from the file
        /// </summary>
        /// <param name="settingName"> The name of the setting </param>
        public StringSetting(string settingName) {
            _name = settingName;
            // null means no value. LoadValue resets to null when the next token is not a string.
            _settingValue = null;
        }

        /// <summary>
        /// Constructor used to create a setting, then load it from XML
        /// </summary>
        /// <param name="node"> The XML node holding the setting </param>
        public StringSetting(IXPathNavigable node) {
            Load(node);
        }

        /// <summary>
        /// Load in the value of the user setting
        /// Assumes StringUserSetting instance is already initialized,
        /// including the _name member data
        /// </summary>
        /// <param name="tokenizer"> </param>
        public override void LoadValue(Tokenizer tokenizer) {
            if (tokenizer.GetToken() != TokenType.String) {
                _settingValue = null;
                return;
            }

            _settingValue = tokenizer.Token;
        }

        /// <summary>
        /// Saves the value of the user setting
        /// </summary>
        /// <param name="tokenizer"> </param>
        public override void SaveValue(Tokenizer tokenizer) {
            // An empty value is not written
            if ((_settingValue == null) || (_settingValue.Length <= 0))
                return;
            tokenizer.Write(",");
            tokenizer.NewLine();
            tokenizer.Write("  Value = \"");
            // Backslashes must be doubled before quotes are escaped. Doing it the other way would
            // also double the backslash just added before each quote. Example: a"b\ becomes
            // a\"b\\.
            string s = _settingValue.Replace("\\", "\\\\").Replace("\"", "\\\"");
            tokenizer.Write(s);
            tokenizer.Write("\"");
        }

        /// <summary>
        /// Saves the type of the user setting
        /// </summary>
        /// <param name="tokenizer"> </param>
        public override void SaveType(Tokenizer tokenizer) {
            tokenizer.Write(TokenizerString);
        }

        /// <summary>
        /// Loads the serializable class from XML
        /// </summary>
        /// <param name="node"></param>
        public override void Load(IXPathNavigable node) {
            XPathNodeIterator iterator = node.CreateNavigator().SelectChildren(XPathNodeType.Element);
            while (iterator.MoveNext()) {
                if (iterator.Current.Name.Equals("value", StringComparison.OrdinalIgnoreCase)) {
                    _settingValue = iterator.Current.Value;
                    continue;
                }
                if (iterator.Current.Name.Equals(UserSetting.XmlElementName, StringComparison.OrdinalIgnoreCase)) {
                    base.Load(iterator.Current);
                    continue;
                }
            }
        }

        /// <summary>
        /// Saves the serializable class to XML
        /// </summary>
        /// <param name="xmlWriter"></param>
        public override void Save(XmlWriter xmlWriter) {
            xmlWriter.WriteStartElement(XmlElementName);
            // A null value is written as an empty element, so reading the XML back gives "" rather
            // than null.
            xmlWriter.WriteElementString("value", _settingValue ?? string.Empty);
            base.Save(xmlWriter);
            xmlWriter.WriteEndElement();
        }
    }
}
