/*
 * Holds a label for one language, where several distinct labels can be merged into one string
 * joined by "@@@". It can look up the label for a preferred language with a fallback, and it reads
 * and writes itself as XML attributes or as two binary strings. The binary reader expects the same
 * field order the writer uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Brevity
{
    public class TextInLanguage
    {
        public string IsoLanguageName { get; set; }
        public string CompositeLabel { get; set; }

        public TextInLanguage(string isoLanguageName, string compositeLabel)
        {
            IsoLanguageName = isoLanguageName;
            CompositeLabel = compositeLabel;
        }

        /// <summary>
        /// Leading and trailing whitespace is dropped, and a label that is then empty is ignored.
        /// </summary>
        public void AddLabel(string label)
        {
            label = label.Trim();
            if (label.Length == 0)
                return;
            if (String.IsNullOrEmpty(CompositeLabel))
                CompositeLabel = label;
            else
            {
                // Contains is only a substring test, so a hit still needs an exact check: with
                // "cat@@@dog", adding "ca" is found as a substring but matches no split entry,
                // giving "cat@@@dog@@@ca", while adding "dog" leaves the label unchanged.
                if (!CompositeLabel.Contains(label))
                    CompositeLabel = String.Format("{0}@@@{1}", CompositeLabel, label);
                else
                {
                    string[] labels = CompositeLabel.Split(new string[] { "@@@" }, StringSplitOptions.RemoveEmptyEntries);
                    if (Array.IndexOf(labels, label) >= 0)
                        return;
                    CompositeLabel = String.Format("{0}@@@{1}", CompositeLabel, label);
                }
            }
        }

        /// <summary>
        /// Returns the first entry whose language equals isoLanguageName exactly, otherwise the
        /// first entry matching the fallback, otherwise an empty string, never null for a missing
        /// match.
        /// </summary>
        public static string GetLabel(List<TextInLanguage> FullNameList, string isoLanguageName, 
            string fallbackIsoLanguageName)
        {
            if ((FullNameList == null) || (FullNameList.Count == 0))
                return "";
            foreach (TextInLanguage textInLanguage in FullNameList)
                if (textInLanguage.IsoLanguageName == isoLanguageName)
                    return textInLanguage.CompositeLabel;
            if (String.IsNullOrEmpty(fallbackIsoLanguageName))
                return "";
            foreach (TextInLanguage textInLanguage in FullNameList)
                if (textInLanguage.IsoLanguageName == fallbackIsoLanguageName)
                    return textInLanguage.CompositeLabel;
            return "";
        }


        #region Save/Load from Text file

        /// <summary>
        /// Writes a Tag element whose Name is "Legacy:Label\" plus the language, e.g.
        /// "Legacy:Label\fr-FR", with the merged label as Value.
        /// </summary>
        public void SaveToCharityXML(XmlWriter xw)
        {
            xw.WriteStartElement("Tag");
            xw.WriteAttributeString("Name", String.Format("Legacy:Label\\{0}", IsoLanguageName));
            xw.WriteAttributeString("Value", CompositeLabel);
            xw.WriteEndElement();
        }

        public void SaveToXML(XmlWriter xw)
        {
            xw.WriteStartElement("Name");
            xw.WriteAttributeString("Language", IsoLanguageName);
            xw.WriteAttributeString("Label", CompositeLabel);
            xw.WriteEndElement();
        }

        /// <summary>
        /// Attributes absent from the node keep the constructor values "en-US" and "test";
        /// attributes other than Language and Label are ignored.
        /// </summary>
        public static TextInLanguage LoadFromXML(XmlNode node)
        {
            TextInLanguage textInLanguage = new TextInLanguage("en-US", "test");
            foreach (XmlAttribute attribute in node.Attributes)
                switch (attribute.Name)
                {
                    case "Language":
                        textInLanguage.IsoLanguageName = attribute.Value;
                        break;
                    case "Label":
                        textInLanguage.CompositeLabel = attribute.Value;
                        break;
                }
            return textInLanguage;
        }

        #endregion


        #region Save/Load from Binary File

        /// <summary>
        /// Writes the label before the language; LoadFromBinary reads them back in this same order.
        /// </summary>
        public void SaveToBinary(BinaryWriter bw, int version)
        {
            bw.Write(CompositeLabel);
            bw.Write(IsoLanguageName);
        }
        public void LoadFromBinary(BinaryReader br, int version)
        {
            CompositeLabel = br.ReadString();
            IsoLanguageName = br.ReadString();
        }
        #endregion
    }
}
