using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Atom
{
    /// <summary>
    /// An atom placed inline in the text; in markup it is written as the atom's saved XML.
    /// </summary>
    public class AtomChunk : ContentChunk
    {
        public Atom Atom { get; }
        public Atom Owner { get; }

        public AtomChunk(TextLine line, TextFormatting format, SpeechStyle style, Atom atom, Atom owner)
            : base(line, format, style)
        {
            Atom = atom;
            Owner = owner;
        }

        public static string EncodeMarkup(Atom atom)
        {
            var stream = new MemoryStream();
            atom.SaveDynamic(stream);
            return "{:atom xml='" + TextContent.EmbeddableLabel(Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF')) + "'}";
        }

        /// <summary>
        /// The atom that an atom tag's XML describes, loaded into the owner's main window.
        /// </summary>
        public static Atom DecodeMarkup(TextMarkupTag tag, Atom owner)
        {
            string xml = tag.Attribute("xml");
            if (string.IsNullOrEmpty(xml) || owner == null)
            {
                return null;
            }
            return Atom.LoadDynamic(owner.MainWindow, new XPathDocument(new StringReader(xml)));
        }

        public override ContentChunk DeepCopyOf()
        {
            return new AtomChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), Atom, Owner);
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            return (includeFormatting ? _format.GetMarkup(prevFormat) : "") + EncodeMarkup(Atom);
        }

        public override bool IsSelectable()
        {
            return true;
        }
    }
}
