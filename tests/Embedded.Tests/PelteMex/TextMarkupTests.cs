/*
 * Tests the inline markup of text formatting, where tags are written as {:name args}.
 * ConsumeUpToTag and ParseOne walk a string passed by ref, cutting off what they read.
 * TextFormatting and ParaFormatting turn themselves into markup and back. Format markup is read by
 * applying one parsed tag at a time until the string runs out. The XML form of a format is read
 * back under a culture that uses a comma as its decimal separator.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Common.Base.DataTypes;
using PelteMex.Atom;
using PelteMex.Core;
using Xunit;

namespace Embedded.Tests.PelteMexText
{
	public class TextMarkupTests
	{
		[Fact]
		public void ConsumeUpToTagStopsAtTheTypeAskedForAndSkipsEscapedBraces()
		{
			// The doubled brace is text, not a tag, and the bold tag is not the type asked for, so
			// both stay in the returned text. The string is left starting at the paragraph tag.
			string text = "a {{:b} b{:b=1}c{:p just=center}d";

			Assert.Equal("a {{:b} b{:b=1}c", TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.Paragraph, false, ref text));
			Assert.Equal("{:p just=center}d", text);

			TextMarkupTag tag = TextMarkupTag.ParseOne(ref text);
			Assert.Equal(TextMarkupTagType.Paragraph, tag.TagType);
			Assert.Equal(HorizontalJust.Center, tag.ParaFormatValue.HorzJust);
			Assert.Equal(-1, tag.ParaFormatValue.Indentation);
			Assert.Equal("d", text);

			// When no matching tag is found, the whole string is returned and the ref string
			// becomes null. That null is what ends read loops such as the markup != null loop
			// below.
			string rest = "no tags";
			Assert.Equal("no tags", TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.Paragraph, false, ref rest));
			Assert.Null(rest);
		}

		[Fact]
		public void QuotedValuesKeepBracesAndEscapedQuotes()
		{
			// In a single-quoted value a backslash escapes a quote and a closing brace is kept as
			// text. The tag therefore ends only at the brace after the closing quote.
			string text = "{:slot='na\\'me' value='x}y'}tail";

			TextMarkupTag tag = TextMarkupTag.ParseOne(ref text);

			Assert.Equal(TextMarkupTagType.Slot, tag.TagType);
			Assert.Equal("na'me", tag.SlotName);
			Assert.Equal("x}y", tag.StringValue);
			Assert.Equal("tail", text);
		}

		[Fact]
		public void FormatMarkupReadBackGivesTheSameFormat()
		{
			var plain = new TextFormatting(new FontDescr("Arial", 12, AtomFontStyle.Regular), Color.Black, Color.Transparent);
			var bold = new TextFormatting(new FontDescr("Arial", 14.5f, AtomFontStyle.Bold | AtomFontStyle.Italic), Color.Red, Color.Transparent);

			// GetMarkup writes only what differs from the format passed in. Both formats use
			// Arial, so no face argument appears.
			string markup = bold.GetMarkup(plain);
			Assert.DoesNotContain("face", markup);

			var read = new TextFormatting(plain);
			// ParseOne cuts each tag off the front of markup and leaves null once it is used up,
			// so this loop applies every tag in turn.
			while (markup != null)
			{
				Assert.True(read.Apply(TextMarkupTag.ParseOne(ref markup)));
			}

			Assert.True(read.SameAs(bold));
			// Against an equal format there is nothing to write, so the markup is empty.
			Assert.Equal("", bold.GetMarkup(read));
		}

		[Fact]
		public void DefaultFormatSavedInACommaCultureLoadsWithItsPointSize()
		{
			// CurrentCulture belongs to the running thread and is seen by the code that runs after
			// this test, so the finally block puts it back.
			var culture = CultureInfo.CurrentCulture;
			// German formatting uses a comma as the decimal separator, so 14.5 would read back
			// wrongly if saving and loading went through the current culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var format = new TextFormatting(new FontDescr("Arial", 14.5f, AtomFontStyle.Bold), Color.Red, Color.Transparent);
				var xml = new StringBuilder();
				using (XmlWriter writer = XmlWriter.Create(xml))
				{
					format.Save(writer);
				}

				// Save writes a defaultFormat element, which is selected from the document root.
				XPathNavigator node = new XPathDocument(new StringReader(xml.ToString())).CreateNavigator().SelectSingleNode("defaultFormat");
				TextFormatting read = TextFormatting.Load(node);

				Assert.Equal(14.5f, read.FontDescr.PtSize);
				Assert.True(read.SameAs(format));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ParagraphMarkupReadBack()
		{
			var format = new ParaFormatting(1, 10, HorizontalJust.Right, 25) { BulletChar = TextContentBullet };
			string markup = format.GetMarkup();

			// The markup is a single paragraph tag, so one ParseOne reads all of it back.
			ParaFormatting read = TextMarkupTag.ParseOne(ref markup).ParaFormatValue;

			Assert.Equal(HorizontalJust.Right, read.HorzJust);
			Assert.Equal(25, read.Indentation);
			Assert.Equal(10, read.ParaLeading);
			Assert.Equal(TextContentBullet, read.BulletChar);
		}

		/// <summary>
		/// The bullet is a non-ASCII character, so the round trip covers characters outside plain
		/// ASCII.
		/// </summary>
		private const char TextContentBullet = '•';
	}
}
