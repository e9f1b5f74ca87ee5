/*
 * Keeps a label's text as a markup string and builds the laid-out TextContent only when it is
 * read, from the current rectangle size, format and justification. Setting the text or format, a
 * size change, loading and copying each drop the cached layout, so the next read builds it again.
 * Load and Save carry the text and both justifications as child value elements, with the base
 * atom's data nested in its own element. Highlight ranges are kept in a list that callers fill and
 * clear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using PelteMex.Core;

namespace PelteMex.Atom
{
	/// <summary>
	/// A block of formatted, read-only text, kept as marked-up text and laid out in the label's
	/// rectangle with its horizontal and vertical justification.
	/// </summary>
	public class Label : AtomClosed
	{
		public new static string XmlNode_Object = "label";
		public const string XmlNode_Text = "text";
		public const string XmlNode_HorzJust = "horzJust";
		public const string XmlNode_VertJust = "vertJust";

		private const string _currentVersion = "1.0";

		/// <summary>
		/// SetMarkupText turns null into an empty string; Load stores the attribute value as read.
		/// </summary>
		private string _markupText = string.Empty;
		/// <summary>
		/// May stay null; GetTextFormattingStyle then supplies the default format.
		/// </summary>
		private TextFormatting _textFormat;
		/// <summary>
		/// Cached layout, where null means out of date; the TextContent getter builds it again on
		/// the next read.
		/// </summary>
		private TextContent _textContent;
		private readonly List<TextHighlightRange> _highlights = new List<TextHighlightRange>();

		public Label(MainWindow mainWindow)
			: base(mainWindow)
		{
			// Defaults for the one-argument constructor; the full constructor overwrites them
			// right after.
			HorzJust = HorizontalJust.Left;
			VertJust = VerticalJust.Top;
		}

		public Label(MainWindow mainWindow, string text, TextFormatting tf, HorizontalJust hJust, VerticalJust vJust, Rectangle rect)
			: this(mainWindow)
		{
			_textFormat = tf;
			HorzJust = hJust;
			VertJust = vJust;
			BoundingBox = rect;
			SetMarkupText(text);
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Label"; }
		}

		public HorizontalJust HorzJust { get; set; }
		public VerticalJust VertJust { get; set; }
		public bool ShowSelectedText { get; set; }
		public bool SuppressDraw { get; set; }

		/// <summary>
		/// The laid-out text, built again whenever the text, format or size changes.
		/// </summary>
		public TextContent TextContent
		{
			get
			{
				if (_textContent == null)
				{
					// Width and height are taken once, when the layout is built, which is why
					// OnTransformChanged has to drop the cache on a size change.
					Size size = LocalRect.Size;
					_textContent = new TextContent(this, _markupText, size.Width, size.Height, GetTextFormattingStyle(),
						new ParaFormatting(1.0f, 1.0f, HorzJust, 0.0f), VertJust, false, false);
				}
				return _textContent;
			}
		}

		public TextLine StartLine
		{
			get { return TextContent.GetFirstLine(); }
		}

		public TextLine EndLine
		{
			get { return TextContent.GetLastLine(); }
		}

		public IEnumerable<TextHighlightRange> Highlights
		{
			get { return _highlights; }
		}

		/// <summary>
		/// The label's text without markup.
		/// </summary>
		public string Text
		{
			get { return TextContent.StripMarkup(_markupText); }
			set { SetMarkupText(value); }
		}

		public void SetMarkupText(string markupText)
		{
			_markupText = markupText ?? string.Empty;
			// The layout is dropped before Invalidate, so the redraw builds it from the new text.
			_textContent = null;
			Invalidate();
		}

		public void SetTextFormat(TextFormatting tf)
		{
			_textFormat = tf;
			_textContent = null;
			Invalidate();
		}

		public TextFormatting GetTextFormattingStyle()
		{
			// With no format set, each call gives a new Arial 12 regular format, black on
			// transparent.
			return _textFormat ?? new TextFormatting(new FontDescr("Arial", 12, Common.Base.DataTypes.AtomFontStyle.Regular), Color.Black, Color.Transparent);
		}

		public bool IsBlank()
		{
			// For example, "   " and "" both count as blank, because the test runs on the stripped
			// text.
			return string.IsNullOrWhiteSpace(Text);
		}

		public void ClearHighlights()
		{
			_highlights.Clear();
		}

		public void AddToHighlights(TextPosition start, TextPosition end, TTSRangeHighlightType type, Color color)
		{
			_highlights.Add(new TextHighlightRange(type, start, end, color));
		}

		public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			// Only Plain strips the markup; every other GetTextType returns the stored markup as
			// it is, and the three flags are not read.
			return type == GetTextType.Plain ? Text : _markupText;
		}

		public override void SetText(string text, bool isUserText, SymbolateType symbolateType)
		{
			SetMarkupText(text);
		}

		public override void OnTransformChanged(AtomTransformType type)
		{
			base.OnTransformChanged(type);
			// Only a size change matters, because the layout is built from width and height; a
			// move keeps the cache.
			if ((type & AtomTransformType.Size) != 0)
			{
				_textContent = null;
			}
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				string value = child.GetAttribute(XmlAttr_Value, string.Empty);
				if (string.Equals(child.Name, XmlNode_Text, StringComparison.OrdinalIgnoreCase))
				{
					// Stored without Invalidate; the cache is dropped once, after all children are
					// read.
					_markupText = value;
				}
				else if (string.Equals(child.Name, XmlNode_HorzJust, StringComparison.OrdinalIgnoreCase))
				{
					// An unreadable or missing value falls back to the default passed to
					// TextConverter.Enum.
					HorzJust = (HorizontalJust)TextConverter.Enum(typeof(HorizontalJust), value, HorizontalJust.Left);
				}
				else if (string.Equals(child.Name, XmlNode_VertJust, StringComparison.OrdinalIgnoreCase))
				{
					VertJust = (VerticalJust)TextConverter.Enum(typeof(VerticalJust), value, VerticalJust.Top);
				}
				else if (string.Equals(child.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					// The base atom's data is nested in a child named by the base element name;
					// other unknown children are skipped.
					base.Load(child, bDisplay);
				}
			}
			_textContent = null;
			return true;
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlAttr_Version, _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			WriteXmlValue(writer, XmlNode_Text, _markupText);
			WriteXmlValue(writer, XmlNode_HorzJust, HorzJust.ToString());
			WriteXmlValue(writer, XmlNode_VertJust, VertJust.ToString());
			// The base data is written after the label's own values, inside the same element, to
			// match the nested reading in Load.
			base.Save(writer);
			writer.WriteEndElement();
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			Label source = sourceAtom as Label;
			if (source == null)
			{
				return;
			}
			// The justification and text come over from the source, and the cache is dropped so
			// the copy lays out for its own rectangle.
			_markupText = source._markupText;
			_textFormat = source._textFormat;
			HorzJust = source.HorzJust;
			VertJust = source.VertJust;
			_textContent = null;
		}
	}
}
