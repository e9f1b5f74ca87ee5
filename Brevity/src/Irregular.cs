using System;
using System.Xml;
using System.IO;

namespace Brevity {
    /// <summary>
    /// One irregular form of a lemma: the inflection type (a POS tag) and the word form. Both
    /// strings are interned when they are set.
    /// </summary>
    public class Irregular {
        /// <summary>
        /// The type of inflection that this irregular represents, as a string.  This string is its
        /// part of speech.
        /// </summary>
        private string _inflectionType;
        public string InflectionType {
            get { return _inflectionType; }
            set {
                _inflectionType = BrevityStringInterning.Intern(value);
            }
        }

        /// <summary>
        /// The inflected word form that this irregular entry contains
        /// </summary>
        private string _inflectedWord;
        public string InflectedWord {
            get { return _inflectedWord; }
            set {
                _inflectedWord = BrevityStringInterning.Intern(value);
            }
        }

        /// <summary>
        /// Read-Only;  true if this Irregular's Inflected Word is set to @ or NONE.
        /// </summary>
        public bool IsDisallowed {
            get {
                // "@" and "NONE" are sentinel words that mark a form as disallowed, not real
                // spellings.
                if((InflectedWord == "@") || (InflectedWord == "NONE"))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Read-Only;  true if this Irregular's InflectionType is set to XX -- this means that
        /// the InflectedWord entry here is a non-canonical lemma.
        /// </summary>
        public bool IsVariant {
            get {
                if(InflectionType == "XX")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Read-Only;  true if this Irregular's InflectionType is a "generic", aka is numbered
        /// on the end.
        /// </summary>
        public bool IsGeneric {
            get {
                // A type ending in a digit counts as generic.
                return !string.IsNullOrEmpty(InflectionType) && char.IsNumber(InflectionType[InflectionType.Length - 1]);
            }
        }

        public bool HasWildcard {
            get {
                return !string.IsNullOrEmpty(InflectionType) && InflectionType[InflectionType.Length - 1] == '*';
            }
        }

        /// <summary>
        /// Constructor for an Irregular entry;  sets both the inflection type and the inflected form.
        /// </summary>
        public Irregular(string inflectionType, string inflectedWord) {
            InflectionType = inflectionType;
            InflectedWord = inflectedWord;
        }

        /// <summary>
        /// Returns a boolean that states whether two Irregular entries are equivalent or not.  They
        /// all must match.
        /// </summary>
        public bool IsEqual(Irregular irregular2) {
            Irregular irregular = this;

            if(irregular.InflectedWord != irregular2.InflectedWord)
                return false;

            if(irregular.InflectionType != irregular2.InflectionType)
                return false;

            return true;
        }

        /// <summary>
        /// Copy the data values out of this Irregular into a new one and return it.
        /// </summary>
        public Irregular MakeCopy() {
            return new Irregular(InflectionType, InflectedWord);
        }

        public bool MatchesInflectionType(string targetInflectionType) {
            if(InflectionType == targetInflectionType)
                return true;

            if(!HasWildcard)
                return false;

            // A type ending in '*' is a prefix match: "VB*" matches "VBD", because the first
            // Length-1 characters are compared.
            return string.Compare(InflectionType, 0, targetInflectionType, 0, (InflectionType.Length-1)) == 0;
        }

        public void SaveToXML(XmlWriter xw, SerializationContext context) {
            if(context.UseVerboseNames)
                xw.WriteStartElement("Irregular");
            else
                xw.WriteStartElement("I");
            if(context.UseVerboseNames)
                xw.WriteAttributeString("Type", InflectionType);
            else
                xw.WriteAttributeString("T", InflectionType);
            if(context.UseVerboseNames)
                xw.WriteAttributeString("Word", InflectedWord);
            else
                xw.WriteAttributeString("W", InflectedWord);

            xw.WriteEndElement();
        }

        /// <summary>
        /// Given a TextReader, constructs an Irregular object with its members initialized
        /// from the input XML data.
        /// </summary>
        public static Irregular LoadFromXML(XmlTextReader xr) {
            // Attributes other than Type/T and Word/W are ignored. A missing attribute leaves that
            // field null.
            Irregular irregular = new Irregular(null, null);
            try {
                while(xr.MoveToNextAttribute()) {
                    switch(xr.Name) {
                        case "Type":
                        case "T":
                            irregular.InflectionType = xr.Value;
                            break;
                        case "Word":
                        case "W":
                            irregular.InflectedWord = xr.Value;
                            break;
                    }
                }
            }
            catch {
                string detail = string.Format("Irregular: {0}\r\nXML Line: {1}",
                  irregular.InflectedWord, xr.LineNumber);
                throw new Exception(detail);
            }

            return irregular;
        }

        public void SaveToBinary(BinaryWriter bw, int version) {
            bw.Write((InflectionType == null) ? "" : InflectionType);
            // A null word is written as "". LoadFromBinary turns "" back into null, so null and
            // empty cannot be told apart after a round trip.
            bw.Write((InflectedWord == null) ? "" : InflectedWord);
        }

        /// <summary>
        /// Read this Irregular's inflection type and inflected word from a BinaryReader object.
        /// An empty inflected word is read as null.
        /// </summary>
        public void LoadFromBinary(BinaryReader br, int version) {
            InflectionType = br.ReadString();
            InflectedWord = br.ReadString();
            if(InflectedWord.Length == 0)
                InflectedWord = null;
        }

        /// <summary>
        /// Given a list of Irregular instances, sort it by inflection type and inflected word.
        /// </summary>
        public static Irregular[] NormalizeIrregulars(Irregular[] irregulars) {
            if((irregulars == null) || (irregulars.Length < 2))
                return irregulars;

            // The array is sorted in place, and the same array is returned.
            Array.Sort(irregulars, new Comparison<Irregular>(CompareByInflectionType));

            return irregulars;
        }

        public override string ToString() {
            return string.Format("{0} {1}",
              (string.IsNullOrEmpty(InflectedWord)) ? "<None>" : InflectedWord,
              (string.IsNullOrEmpty(InflectionType)) ? "<None>" : InflectionType);
        }

        ///////////
        // UTILITY

        public static int CompareByInflectionType(Irregular irregular1, Irregular irregular2) {
            int result = string.Compare(irregular1.InflectionType, irregular2.InflectionType);

            if(result != 0)
                return result;

            result = string.Compare(irregular1.InflectedWord, irregular2.InflectedWord);

            if(result != 0)
                return result;

            // Equal entries are ordered by hash code and never return 0. Two different objects may
            // still get a different order between runs.
            if(irregular1.GetHashCode() < irregular2.GetHashCode())
                return -1;
            return 1;
        }
    }
}
