/*
 * Describes the font and colors of a run of text and converts them to and from markup. GetMarkup
 * writes only the tags that differ from the previous format, Apply changes a format by one parsed
 * tag, and Save and Load keep a default format as XML attributes. Both constructors build a new
 * FontDescr, so changing one format's font, for example through Apply, never alters another
 * format.
 */
using System.Drawing;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Common.Base.DataTypes;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// The font and colors of a run of text.
    /// </summary>
    public class TextFormatting
    {
        public FontDescr FontDescr;
        public Color TheColor;
        public Color BackgroundColor;

        public TextFormatting(FontDescr fontDescr, Color color, Color backgroundColor)
        {
            // Only Name, PtSize and Style are carried into the new FontDescr.
            FontDescr = new FontDescr(fontDescr.Name, fontDescr.PtSize, fontDescr.Style);
            TheColor = color;
            BackgroundColor = backgroundColor;
        }

        public TextFormatting(TextFormatting format) : this(format.FontDescr, format.TheColor, format.BackgroundColor)
        {
        }

        public bool SameAs(TextFormatting other)
        {
            // Colors are compared by ARGB value, so a named color and an unnamed color with the
            // same value count as equal, which Color's own equality would not.
            return other != null && FontDescr.Equals(other.FontDescr) &&
                TheColor.ToArgb() == other.TheColor.ToArgb() && BackgroundColor.ToArgb() == other.BackgroundColor.ToArgb();
        }

        /// <summary>
        /// The markup tags that turn prevFormat into this format; all of them when prevFormat is null.
        /// </summary>
        public string GetMarkup(TextFormatting prevFormat)
        {
            var sb = new StringBuilder();
            // A null prevFormat makes prev null, and every test below then writes its tag. For
            // example, going from regular to bold with the same face, size and colors writes only
            // {:b=1}.
            FontDescr prev = prevFormat?.FontDescr;

            if (prev == null || prev.Name != FontDescr.Name)
                sb.Append("{:face='").Append(FontDescr.Name.Replace("'", @"\'")).Append("'}");
            if (prev == null || prev.PtSize != FontDescr.PtSize)
                sb.Append("{:size=").Append(TextConverter.ToString(FontDescr.PtSize, typeof(float))).Append('}');
            AppendStyle(sb, prev, AtomFontStyle.Bold, "b");
            AppendStyle(sb, prev, AtomFontStyle.Italic, "i");
            AppendStyle(sb, prev, AtomFontStyle.Underline, "u");
            AppendStyle(sb, prev, AtomFontStyle.Strikeout, "s");
            if (prevFormat == null || prevFormat.TheColor.ToArgb() != TheColor.ToArgb())
                sb.Append("{:color=").Append(TextConverter.ToString(TheColor)).Append('}');
            if (prevFormat == null || prevFormat.BackgroundColor.ToArgb() != BackgroundColor.ToArgb())
                sb.Append("{:bkgcolor=").Append(TextConverter.ToString(BackgroundColor)).Append('}');

            return sb.ToString();
        }

        private void AppendStyle(StringBuilder sb, FontDescr prev, AtomFontStyle style, string tag)
        {
            // A style bit is written as =1 or =0 only when it differs from prev, so turning bold
            // off writes {:b=0}.
            bool on = (FontDescr.Style & style) != 0;
            if (prev == null || ((prev.Style & style) != 0) != on)
                sb.Append("{:").Append(tag).Append('=').Append(on ? '1' : '0').Append('}');
        }

        /// <summary>
        /// Changes this format by one markup tag; returns false for a tag that is not a format tag.
        /// </summary>
        public bool Apply(TextMarkupTag tag)
        {
            switch (tag.TagType)
            {
                // Font tags change this object's FontDescr in place. TextLine.ChunkFromTag
                // therefore calls Apply on a copy and keeps the copy only when the result is true.
                case TextMarkupTagType.Face: FontDescr.Name = tag.StringValue; return true;
                case TextMarkupTagType.PointSize: FontDescr.PtSize = tag.FloatValue; return true;
                case TextMarkupTagType.Bold: FontDescr.SetStyleAttribute(AtomFontStyle.Bold, tag.BoolValue); return true;
                case TextMarkupTagType.Italic: FontDescr.SetStyleAttribute(AtomFontStyle.Italic, tag.BoolValue); return true;
                case TextMarkupTagType.Underline: FontDescr.SetStyleAttribute(AtomFontStyle.Underline, tag.BoolValue); return true;
                case TextMarkupTagType.Strike: FontDescr.SetStyleAttribute(AtomFontStyle.Strikeout, tag.BoolValue); return true;
                // Both color tags read their value through the string's Color conversion, as Load
                // does.
                case TextMarkupTagType.Color: TheColor = tag.StringValue.Color(); return true;
                case TextMarkupTagType.BkgColor: BackgroundColor = tag.StringValue.Color(); return true;
                default: return false;
            }
        }

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("defaultFormat");
            writer.WriteAttributeString("font", FontDescr.ToString());
            writer.WriteAttributeString("color", TextConverter.ToString(TheColor));
            writer.WriteAttributeString("bkgColor", TextConverter.ToString(BackgroundColor));
            writer.WriteEndElement();
        }

        public static TextFormatting Load(XPathNavigator node)
        {
            // Reads back the three attributes that Save writes. The element name is not checked,
            // so the caller chooses the node.
            return new TextFormatting(FontDescr.SafelyParse(node.GetAttribute("font", string.Empty)),
                node.GetAttribute("color", string.Empty).Color(),
                node.GetAttribute("bkgColor", string.Empty).Color());
        }
    }
}
