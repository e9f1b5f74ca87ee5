using System;
using System.IO;
using System.Xml;

namespace Brevity
{
    /// <summary>
    /// One pronunciation of a parteme: the phonemes, a stress mark per phoneme ('1' primary,
    /// '2' secondary, '0' an unstressed vowel, '-' a consonant), the inflection type it is the
    /// pronunciation of (null for the root) and, optionally, the one lexeme it belongs to.
    /// </summary>
    public class Phonology
    {
        private const string SuffixVowels = "aeiouyæɑɒɔəɛɜɝɚɪʊʌɐøœɨʉɯɤ";

        private string _pronunciation;
        public string Pronunciation
        {
            get { return _pronunciation; }
            set { _pronunciation = BrevityStringInterning.Intern(value); }
        }

        public string Emphasis { get; set; } = "";

        private string _inflectionType;
        public string InflectionType
        {
            get { return _inflectionType; }
            set { _inflectionType = BrevityStringInterning.Intern(value); }
        }

        public bool HasInflectionType { get { return !string.IsNullOrEmpty(InflectionType); } }

        /// <summary>
        /// Set for an automatic root: an inflected pronunciation stored as a root of its own.
        /// </summary>
        public bool IsRoot { get; set; }

        /// <summary>
        /// The lexeme this pronunciation belongs to; null when it serves every lexeme. After a
        /// load it is a placeholder holding only the ID until the parteme resolves it.
        /// </summary>
        public Lexeme Lexeme { get; set; }

        public static bool isSuffixVowel(char ch)
        {
            return SuffixVowels.IndexOf(ch) >= 0;
        }

        public Phonology MakeCopy()
        {
            Phonology copy = new Phonology();
            copy.Pronunciation = Pronunciation;
            copy.Emphasis = Emphasis;
            copy.InflectionType = InflectionType;
            copy.IsRoot = IsRoot;
            copy.Lexeme = Lexeme;
            return copy;
        }

        public bool IsEqual(Phonology phonology2)
        {
            return Pronunciation == phonology2.Pronunciation
                && Emphasis == phonology2.Emphasis
                && InflectionType == phonology2.InflectionType
                && Lexeme == phonology2.Lexeme;
        }

        /// <summary>
        /// The phonemes from the last primary stress to the end, or the whole pronunciation when
        /// no stress is marked.
        /// </summary>
        private string GetRhymeTail()
        {
            int index = string.IsNullOrEmpty(Emphasis) ? -1 : Emphasis.LastIndexOf('1');
            if (index < 0 || index >= Pronunciation.Length)
                return Pronunciation;
            return Pronunciation.Substring(index);
        }

        /// <summary>
        /// True when the other pronunciation ends in the same stressed sounds as this one but is a
        /// different word: not this pronunciation and not the search term itself.
        /// </summary>
        public bool IsPerfectRhyme(Phonology phonology2, string searchTerm)
        {
            if (string.IsNullOrEmpty(Pronunciation) || string.IsNullOrEmpty(phonology2.Pronunciation))
                return false;
            if (phonology2.Pronunciation == Pronunciation || phonology2.Pronunciation == searchTerm)
                return false;
            return GetRhymeTail() == phonology2.GetRhymeTail();
        }

        /// <summary>
        /// Inflects this root pronunciation without a phonology inflector, for the English
        /// regular endings: -s/-z/-ɪz (NNS, VBZ), -t/-d/-ɪd (VBD, VBN) and -ɪŋ (VBG). Other types
        /// give null.
        /// </summary>
        public Phonology GetInflectedPhonology(string inflectedPOS)
        {
            if (string.IsNullOrEmpty(Pronunciation) || string.IsNullOrEmpty(inflectedPOS))
                return null;
            char last = Pronunciation[Pronunciation.Length - 1];
            string suffix;
            switch (inflectedPOS)
            {
                case "NNS":
                case "VBZ":
                    if ("szʃʒ".IndexOf(last) >= 0 || Pronunciation.EndsWith("tʃ") || Pronunciation.EndsWith("dʒ"))
                        suffix = "ɪz";
                    else if ("ptkfθ".IndexOf(last) >= 0)
                        suffix = "s";
                    else
                        suffix = "z";
                    break;
                case "VBD":
                case "VBN":
                    if (last == 't' || last == 'd')
                        suffix = "ɪd";
                    else if ("pkfθsʃ".IndexOf(last) >= 0 || Pronunciation.EndsWith("tʃ"))
                        suffix = "t";
                    else
                        suffix = "d";
                    break;
                case "VBG":
                    suffix = "ɪŋ";
                    break;
                default:
                    return null;
            }
            Phonology inflected = MakeCopy();
            inflected.Pronunciation = Pronunciation + suffix;
            foreach (char ch in suffix)
                inflected.Emphasis += isSuffixVowel(ch) ? "0" : "-";
            inflected.InflectionType = inflectedPOS;
            inflected.IsRoot = false;
            return inflected;
        }

        public void SaveToXML(XmlWriter xw, SerializationContext context)
        {
            xw.WriteStartElement(context.UseVerboseNames ? "Phonology" : "G");
            if (HasInflectionType)
                xw.WriteAttributeString(context.UseVerboseNames ? "Type" : "T", InflectionType);
            xw.WriteAttributeString(context.UseVerboseNames ? "Pronunciation" : "P", Pronunciation ?? "");
            if (!string.IsNullOrEmpty(Emphasis))
                xw.WriteAttributeString(context.UseVerboseNames ? "Emphasis" : "E", Emphasis);
            if (Lexeme != null)
                xw.WriteAttributeString(context.UseVerboseNames ? "Lexeme" : "L", Lexeme.ID.ToString());
            if (IsRoot)
                xw.WriteAttributeString(context.UseVerboseNames ? "Root" : "R", "1");
            xw.WriteEndElement();
        }

        public static Phonology LoadFromXML(XmlTextReader xr)
        {
            Phonology phonology = new Phonology();
            try
            {
                while (xr.MoveToNextAttribute())
                {
                    switch (xr.Name)
                    {
                        case "Type":
                        case "T":
                            phonology.InflectionType = xr.Value;
                            break;
                        case "Pronunciation":
                        case "P":
                            phonology.Pronunciation = xr.Value;
                            break;
                        case "Emphasis":
                        case "E":
                            phonology.Emphasis = xr.Value;
                            break;
                        case "Lexeme":
                        case "L":
                            phonology.Lexeme = CreateLexemePlaceholder(Convert.ToInt32(xr.Value));
                            break;
                        case "Root":
                        case "R":
                            phonology.IsRoot = xr.Value == "1";
                            break;
                    }
                }
            }
            catch
            {
                throw new Exception(string.Format("Phonology: {0}\r\nXML Line: {1}", phonology.Pronunciation, xr.LineNumber));
            }
            return phonology;
        }

        public void SaveToBinary(BinaryWriter bw, int version)
        {
            bw.Write(InflectionType ?? "");
            bw.Write(Pronunciation ?? "");
            bw.Write(Emphasis ?? "");
            bw.Write(Lexeme == null ? -1 : Lexeme.ID);
            bw.Write(IsRoot);
        }

        /// <summary>
        /// An empty inflection type is read as null, and a lexeme ID as a placeholder lexeme.
        /// </summary>
        public void LoadFromBinary(BinaryReader br, int version)
        {
            InflectionType = br.ReadString();
            if (InflectionType.Length == 0)
                InflectionType = null;
            Pronunciation = br.ReadString();
            Emphasis = br.ReadString();
            int lexemeID = br.ReadInt32();
            Lexeme = lexemeID < 0 ? null : CreateLexemePlaceholder(lexemeID);
            IsRoot = br.ReadBoolean();
        }

        private static Lexeme CreateLexemePlaceholder(int lexemeID)
        {
            Lexeme lexeme = new Lexeme(lexemeID, null);
            lexeme.IsPlaceholder = true;
            return lexeme;
        }

        /// <summary>
        /// Sorts the phonologies by inflection type, then pronunciation, in place.
        /// </summary>
        public static Phonology[] NormalizePhonologies(Phonology[] phonologies)
        {
            if (phonologies == null || phonologies.Length < 2)
                return phonologies;
            Array.Sort(phonologies, (p1, p2) =>
            {
                int result = string.CompareOrdinal(p1.InflectionType, p2.InflectionType);
                return result != 0 ? result : string.CompareOrdinal(p1.Pronunciation, p2.Pronunciation);
            });
            return phonologies;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Pronunciation, InflectionType ?? "<Root>");
        }
    }
}
