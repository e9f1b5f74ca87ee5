/*
 * Tests TextContent, the editable rich text model: inserting and deleting with markup, word
 * wrapping, document markup round trips, word moves, point-to-position hit testing and the
 * ordering of positions. A measurement service with fixed character widths is registered in the
 * static constructor, so line breaks and coordinates can be worked out by hand. Content builds
 * each model from the same base format in a 160 wide, 500 high area.
 */
using System.Drawing;
using Common.Base.DataTypes;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Text;
using PelteMex.Rubicon.Rubicon;
using Xunit;

namespace Embedded.Tests.PelteMexText
{
	/// <summary>
	/// The host's part of measuring text: a fixed advance of half the font size per character,
	/// lines 1.25 sizes high, breaks after the last space that fits.
	/// </summary>
	internal class FixedAdvanceMeasurement : ITextMeasurementService
	{
		/// <summary>
		/// With the 16 px font used by these tests, a line is 20 high and a character 8 wide, so
		/// "Hello" measures 40.
		/// </summary>
		public TextMeasurement MeasureText(TextMeasureRequest request) =>
			new TextMeasurement(request.Font.Size * 1.25f, request.Text.Length * request.Font.Size / 2, request.Font.Size, request.Font.Size / 4);

		/// <summary>
		/// Returns the index just past the last space among the characters that fit, or -1 when
		/// there is no such space. At width 160 and 16 px, 20 characters fit. In "The quick brown
		/// fox jumps..." the last space below index 20 is at 19, so the split is 20 and "The quick
		/// brown fox " stays on the first line.
		/// </summary>
		public int SplitAt(TextSplitRequest request)
		{
			int fits = SplitAtExact(request);
			int split = -1;
			for (int i = 0; i < request.Text.Length && i < fits; i++)
			{
				// Storing i + 1 keeps the space at the end of the line before the break.
				if (request.Text[i] == ' ') split = i + 1;
			}
			return split;
		}

		/// <summary>
		/// Counts whole characters that fit, truncating any fraction: 160 / (16 / 2) = 20.
		/// </summary>
		public int SplitAtExact(TextSplitRequest request) => (int)(request.MaxWidth / (request.Font.Size / 2));
	}

	public class TextModelTests
	{
		static TextModelTests()
		{
			// Registering here ensures the measurement is in place before the first test builds a
			// TextContent.
			TextRendering.Register(new FixedAdvanceMeasurement());
		}

		/// <summary>
		/// The base format every Content starts from: 12 pt regular Arial in black on a transparent
		/// background.
		/// </summary>
		private static readonly TextFormatting Plain = new TextFormatting(new FontDescr("Arial", 12, AtomFontStyle.Regular), Color.Black, Color.Transparent);

		// 12 pt is 16 px: 8 px a character, so a 160 wide content holds 20 characters a line.
		private static TextContent Content(string markup) =>
			new TextContent(null, markup, 160, 500, Plain, new ParaFormatting(1, 10, HorizontalJust.Left, 0), VerticalJust.Top, false, false);

		/// <summary>
		/// Returns the start of the found text and fails the test if the text is not found, so
		/// callers can use the position directly.
		/// </summary>
		private static TextPosition Find(TextContent content, string text)
		{
			TextPosition start, end;
			Assert.True(content.Find(text, true, null, null, out start, out end));
			return start;
		}

		[Fact]
		public void MarkupInsertedAtTheCaretLeavesTheCaretAfterIt()
		{
			TextContent content = Content("Hello world");
			bool wrapped;

			// InsertText parses the markup, so only "bold" gets the bold style. It returns the
			// caret just past the inserted text, at the "w" of "world".
			TextPosition caret = content.InsertText("big {:b=1}bold{:b=0} ", Find(content, "world"), out wrapped);

			Assert.Equal("Hello big bold world", content.GetText(null, null));
			Assert.Equal("w", content.CharacterAt(caret));
			Assert.Equal(AtomFontStyle.Bold, content.TextFormatAt(Find(content, "bold")).FontDescr.Style);
			// The closing {:b=0} resets the style, so the text at the caret stays regular.
			Assert.Equal(AtomFontStyle.Regular, content.TextFormatAt(caret).FontDescr.Style);
		}

		[Fact]
		public void LongTextWrapsAtWordsAndRewrapsWhenNarrowed()
		{
			TextContent content = Content("The quick brown fox jumps over the lazy dog");

			// The text has 43 characters at 20 a line. "The quick brown fox " and "jumps over the
			// lazy " take 20 each, and "dog" goes to a third line.
			Assert.Equal(3, content.NumberOfLines());
			Assert.Equal("The quick brown fox ", content.GetFirstLine().GetText(null, null));

			// At 400 wide, 50 characters fit, so the whole text rewraps onto one line.
			content.Resize(400, 500);

			Assert.Equal(1, content.NumberOfLines());
		}

		[Fact]
		public void DocumentMarkupLoadsBackToTheSameText()
		{
			// The markup mixes character, paragraph, sound, slot, tab and code tags. The {:p} tag
			// starts the second paragraph, and its justification belongs to that paragraph.
			TextContent content = Content("Hello {:i=1}there{:i=0}{:p just=center}{:sound='ding'} a {:slot='name' value='Ann'} {:tab}{:code='x+1'}");
			// Underlining part of "Hello" adds a format run that was not in the source markup.
			content.AddFontStyle(Find(content, "Hello"), content.NextPosition(Find(content, "Hell")), AtomFontStyle.Underline);
			string markup = content.GetText(GetTextType.DocumentMarkup, true, true, true);

			TextContent loaded = Content(markup);

			// Saving, loading and saving again gives the same markup, so the round trip neither
			// loses nor adds anything.
			Assert.Equal(markup, loaded.GetText(GetTextType.DocumentMarkup, true, true, true));
			Assert.Equal(2, loaded.Paragraphs.Count);
			Assert.Equal(HorizontalJust.Center, loaded.Paragraphs[1].Formatting.HorzJust);
		}

		[Fact]
		public void FormattingASelectionSplitsTheTextAtItsEnds()
		{
			TextContent content = Content("one two three");
			TextPosition start = Find(content, "two");

			// Recolouring a span inside one chunk splits that chunk, and the text before and after
			// the span must stay black.
			content.ChangeTextColor(start, content.NextPosition(content.NextPosition(start)), Color.Red);

			// edits split chunks, so positions are found again afterwards
			Assert.Equal(Color.Red, content.TextFormatAt(Find(content, "two")).TheColor);
			Assert.Equal(Color.Black, content.TextFormatAt(Find(content, " three")).TheColor);
			Assert.Equal(Color.Black, content.TextFormatAt(content.StartPositionOf()).TheColor);
			Assert.Equal("one two three", content.GetText(null, null));
		}

		[Fact]
		public void WordMovesAndTheWordUnderTheCaret()
		{
			TextContent content = Content("Hi, you there{:p}next");
			TextPosition you = Find(content, "you");

			// Word moves skip punctuation and spaces, so from the start, past "Hi, ", the next
			// word is "you".
			Assert.Equal(you, content.MoveForwardWord(content.StartPositionOf()));
			// A forward move from the last word of a paragraph goes on to the first word of the
			// next paragraph.
			Assert.Equal(Find(content, "next"), content.MoveForwardWord(Find(content, "there")));
			Assert.Equal(you, content.MoveBackWord(Find(content, "there")));

			TextPosition start, end;
			// A position inside the word, one past its start, gives the bounds of the whole word.
			Assert.True(content.FindWordAtPosition(content.NextPosition(you), false, out start, out end));
			Assert.Equal("you", content.GetText(start, end));
		}

		[Fact]
		public void PointAndPositionConvertBothWays()
		{
			TextContent content = Content("The quick brown fox jumps over the lazy dog");
			TextLine top = content.GetFirstLine();
			ContentChunk chunk;
			float offX, offY;

			// x 49 lies in the seventh 8 px cell (48 to 56), and y 25 lies in the second 20 px
			// line, "jumps over the lazy ". The seventh character of that line is the "o" of
			// "over".
			TextPosition pos = content.XYToPosition(top, 8f * 6 + 1, 25, true, out chunk, out offX, out offY);

			Assert.Equal("o", content.CharacterAt(pos));
			Assert.Equal(1, pos.LineIdx);
			float x, y;
			Assert.True(content.PositionToXY(top, pos, out x, out y));
			// PositionToXY gives the left edge of the character cell, 6 * 8 = 48. The expected y
			// is the first line's 20 px height plus one.
			Assert.Equal(48f, x);
			Assert.Equal(16 * 1.25f + 1, y);
		}

		[Fact]
		public void PositionsOrderByParagraphThenLineThenChunk()
		{
			// The first paragraph wraps after "The quick brown fox ", so it has two lines before
			// "zed" starts the second paragraph.
			TextContent content = Content("The quick brown fox jumps over{:p}zed");

			TextPosition endOfFirstLine = content.GetFirstLine().EndPositionOf();
			TextPosition secondLine = content.NextPosition(endOfFirstLine);
			TextPosition nextPara = Find(content, "zed");

			Assert.Equal(1, secondLine.LineIdx);
			// Positions compare by paragraph, then line, then chunk. A later line of the same
			// paragraph is therefore greater, and a later paragraph greater still.
			Assert.True(endOfFirstLine < secondLine);
			Assert.True(secondLine < nextPara);
			Assert.True(nextPara > content.Paragraphs[0].EndPositionOf());
			Assert.True(nextPara >= new TextPosition(nextPara));
			// A null operand makes the comparison false rather than throwing.
			Assert.False(null > nextPara);
			// Stepping forward and then back returns a position equal to the one started from.
			Assert.Equal(secondLine, content.PrevPosition(content.NextPosition(secondLine)));
		}

		[Fact]
		public void TypingAtAParagraphEndStaysInThatParagraph()
		{
			TextContent content = Content("ab{:p}cd");
			bool wrapped;

			// Inserting at the end position of paragraph 0 puts the text there rather than at the
			// start of the next paragraph. The caret is that paragraph's new end.
			TextPosition caret = content.InsertText("X", content.Paragraphs[0].EndPositionOf(), out wrapped);

			// GetText joins paragraphs with a newline.
			Assert.Equal("abX\ncd", content.GetText(null, null));
			Assert.Equal(content.Paragraphs[0].EndPositionOf(), caret);
		}

		[Fact]
		public void DeletingAcrossParagraphsJoinsThem()
		{
			TextContent content = Content("first{:p}middle{:p}last one");
			TextLine top = content.GetFirstLine();
			bool wrapped;

			// The end is one position before "one", and the expected "fione" shows that the space
			// there is removed along with the rest. DeleteText takes top by ref because removing
			// lines can change which line comes first.
			TextPosition caret = content.DeleteText(Find(content, "rst"), content.PrevPosition(Find(content, "one")), ref top, out wrapped);

			Assert.Equal("fione", content.GetText(null, null));
			// Deleting across both paragraph breaks merges all three paragraphs into one.
			Assert.Single(content.Paragraphs);
			Assert.Equal("o", content.CharacterAt(caret));
		}

		[Fact]
		public void SpeechStylesAreSpokenAsEngineTags()
		{
			TextContent content = Content("a {:speechStyle rate=3 whisper=1}quiet{:silence=500}");
			// Speaking text turns markup into speech engine tags. The speechStyle tag becomes a
			// reset, a rate tag and a whisper tag, and the silence tag keeps its 500.
			string spoken = content.GetSpeakingText(null, null);

			string text = spoken;
			// Consuming up to type None stops at the next tag of any kind and returns only the
			// text before it.
			Assert.Equal("a ", TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.None, true, ref text));
			Assert.Equal(TextMarkupTagType.TTSReset, TextMarkupTag.ParseOne(ref text).TagType);
			TextMarkupTag rate = TextMarkupTag.ParseOne(ref text);
			Assert.Equal(TextMarkupTagType.TTSSpeechRate, rate.TagType);
			Assert.Equal(3, rate.IntValue);
			Assert.Equal(TextMarkupTagType.TTSSpeechWhisper, TextMarkupTag.ParseOne(ref text).TagType);
			Assert.Equal("quiet", TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.None, true, ref text));
			Assert.Equal(500, TextMarkupTag.ParseOne(ref text).IntValue);
		}
	}
}
