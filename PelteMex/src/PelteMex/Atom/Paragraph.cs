/*
 * Holds one paragraph as an ordered list of wrapped TextLines, each a list of content chunks, and
 * routes edits, formatting, text extraction, search and wrapping to those lines. Public methods
 * take TextPositions made of a line index, a chunk index and an in-chunk index. Null endpoints are
 * replaced by the paragraph's start or end. A range is split into a partial first line, whole
 * middle lines and a partial last line, each handled by TextLine. Indent, width and symbol changes
 * reflow through WrapFrom, which asks the owning TextContent for allowed widths. Positions built
 * here use TextContent.Paragraphs.IndexOf(this), which gives -1 while the paragraph is not in that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Common.Base.DataTypes;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// defines text formatting (see TextFormatting class) as well as text(s) of uniform formatting
    /// </summary>
    public class Paragraph : IDisposable
    {
        /// <summary>
        /// Owning content; it supplies allowable line widths, the tab size, the NoWrap flag,
        /// position stepping and this paragraph's index in its list.
        /// </summary>
        private TextContent _textContent;
        /// <summary>
        /// Lines in display order; a TextPosition's LineIdx indexes straight into this list, so
        /// inserting or removing lines shifts the meaning of later positions.
        /// </summary>
        private List<TextLine> _lines;
        private ParaFormatting _formatting;
        /// <summary>
        /// Width used by CalculateLineX for justification; Resize sets it and then rewraps every
        /// line.
        /// </summary>
        private float _maxWidth;
        private bool _isPageBreak;
        /// <summary>
        /// Set by the first Dispose call so that later calls do nothing.
        /// </summary>
        private bool _disposed;

        #region Internal Paragraph helpers

            internal bool IsPageBreak
            {
                get { return _isPageBreak; }
                set { _isPageBreak = value; }
            }

        #endregion

        #region Public Paragraph properties

            public float MaxWidth
            {
                get { return _maxWidth; }
                set { _maxWidth = value; }
            }

            public ParaFormatting Formatting
            {
                get { return _formatting; }
            }

            /// <summary>
            /// Returns the TextFormatting of the last chunk of this paragraph.
            /// Throws if the paragraph has no lines or its last line has no chunks.
            /// </summary>
            public TextFormatting TextFormat
            {
                get 
                {
                    if (Lines.Count == 0 || Lines[Lines.Count - 1].Chunks.Count == 0)
                    {
                        throw new Exception("Bad paragraph in Paragraph.TextFormat");
                    
                    }
                    
                    return Lines[Lines.Count - 1].NthChunk(Lines[Lines.Count - 1].Chunks.Count - 1).TextFormat;
                }
            }

            public SpeechStyle SpeechStyle
            {
                get
                {
                    // Works like TextFormat but returns the speech style of the last chunk, which
                    // is usually the end-of-paragraph chunk.
                    if (Lines.Count == 0  || Lines[Lines.Count - 1].Chunks.Count == 0)
                    {
                        throw new Exception("Bad paragraph in Paragraph.TextFormat");

                    }

                    return Lines[Lines.Count - 1].NthChunk(Lines[Lines.Count - 1].Chunks.Count - 1).TheSpeechStyle;
                }
            }

            public TextContent OwningContent
            {
                get { return _textContent; }
                set { _textContent = value; }
            }

            public List<TextLine> Lines
            {
                get { return _lines; }
            }

        #endregion

        #region Construction/Destruction and Deep Copy

            /// <summary>
            /// Leaves _lines null; AppendEndPara creates the list if it is still null.
            /// </summary>
            private Paragraph()
            {
            }

            // Create fresh paragraph with initial formatting
            public Paragraph(TextContent content, float wd, ParaFormatting paraForm, TextFormatting textForm, SpeechStyle speechStyle)
            {
                // A fresh paragraph has one line holding only an end-of-paragraph chunk, so
                // TextFormat, SpeechStyle and the start and end positions are available at once.
                _lines = new List<TextLine>();
                _lines.Add(new TextLine(this, null));
                _textContent = content;
                _formatting = new ParaFormatting(paraForm);
                _maxWidth = wd;

                TextLine line = _lines[0];
                line.Chunks.Add(new EndOfParaChunk(line, textForm, speechStyle));
            }

            // Create a new split off another paragraph
            public Paragraph(Paragraph para, TextLine initLine)
            {
                // The given line becomes this paragraph's only line and is re-parented to it.
                // Content and width come from the source paragraph, and SplitAt moves any later
                // lines across afterwards.
                _lines = new List<TextLine>();
                _lines.Add(initLine);
                _textContent = para.OwningContent;
                _formatting = new ParaFormatting(para.Formatting);
                _maxWidth = para.MaxWidth;
                initLine.OwningParagraph = this;
            }

            public Paragraph DeepCopyOf()
            {
                // TextFormat and SpeechStyle are read from this paragraph, so copying throws if
                // its last line has no chunks. The placeholder line made by the constructor is
                // cleared, and each line is deep-copied and re-parented to the copy.
                Paragraph answer = new Paragraph(_textContent, _maxWidth, _formatting, 
                    TextFormat, SpeechStyle);

                answer.Lines.Clear();

                if (_lines != null)
                {
                    for (int i = 0; i < _lines.Count; i++)
                    {
                        TextLine copiedLine = _lines[i].DeepCopyOf();
                        copiedLine.OwningParagraph = answer;
                        answer.Lines.Add(copiedLine);
                    }
                }
                return answer;
            }


        #endregion

        #region External Paragraph text manipulation
        #region Top level text insertion

            public TextPosition InsertText(string text, TextPosition pos)
            {
                // A null position means append at the end of the paragraph. This method does no
                // rewrapping itself; the line returns the resulting position.
                if (pos == null)
                {
                    pos = EndPositionOf();
                }

                // NthLine returns null for an index outside 0..Count-1, and that is reported as an
                // ArgumentException.
                TextLine line = NthLine(pos.LineIdx);

                if (line == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.InsertText");
                }

                return line.InsertText(text, pos);
            }

            internal TextPosition InsertChunk(ContentChunk chunk, TextPosition pos)
            {
                // Same route as InsertText, for a chunk that is not plain text.
                if (pos == null)
                {
                    pos = EndPositionOf();
                }

                TextLine line = NthLine(pos.LineIdx);

                if (line == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.InsertChunk");
                }

                return line.InsertChunk(chunk, pos);
            }

        #endregion

        #region Top level text deletion

            public void DeleteText(TextPosition pos1, TextPosition pos2)
            {
                if (pos1 == null)
                {
                    pos1 = StartPositionOf();
                }

                if (pos2 == null)
                {
                    pos2 = EndPositionOf();
                }

                TextLine line1 = NthLine(pos1.LineIdx);

                if (line1 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.DeleteText");
                }

                // When both ends are on one line, that line handles the whole range.
                if (pos1.LineIdx == pos2.LineIdx)
                {
                    // Special case -- both in same line
                    line1.DeleteText(pos1, pos2);
                    return;
                }

                TextLine line2 = NthLine(pos2.LineIdx);

                if (line2 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.DeletText");
                }

                // Delete from pos1 to end of line1
                line1.DeleteText(pos1, null);

                // Delete any lines between line1 and line2
                if (pos2.LineIdx - pos1.LineIdx > 1)
                {
                    for (int i = pos1.LineIdx + 1; i < pos2.LineIdx; i++)
                    {
                        _lines[i].Dispose();
                    }
                    _lines.RemoveRange(pos1.LineIdx + 1, pos2.LineIdx - (pos1.LineIdx + 1));
                }

                // Delete from start of line2 to pos2
                line2.DeleteText(null, pos2);
            }

        #endregion

        #region Top level text formatting changes

            public void SetTextFormat(TextPosition pos1, TextPosition pos2, TextFormatting format)
            {
                if (pos1 == null)
                {
                    pos1 = StartPositionOf();
                }

                // When pos2 compares equal to the position just before the end, it is widened to
                // the end. Formatting up to the last visible character then also formats the
                // end-of-paragraph chunk.
                if (pos2 == null || pos2 == _textContent.PrevPosition(EndPositionOf()))
                {
                    pos2 = EndPositionOf();
                }
                
                TextLine line1 = NthLine(pos1.LineIdx);

                if (line1 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.SetTextFormat");
                }

                if (pos1.LineIdx == pos2.LineIdx)
                {
                    // Special case -- both in same line
                    line1.SetTextFormat(pos1, pos2, format);
                    return;
                }

                TextLine line2 = NthLine(pos2.LineIdx);

                if (line2 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.SetTextFormat");
                }

                // Set from pos1 to end of line1
                line1.SetTextFormat(pos1, null, format);

                // Set any lines between line1 and line2
                for (int i = pos1.LineIdx + 1; i < pos2.LineIdx; i++)
                {
                    // Middle lines are formatted whole by passing null for both ends.
                    _lines[i].SetTextFormat(null, null, format);
                }

                // Set from start of line2 to pos2
                line2.SetTextFormat(null, pos2, format);
            }

            // Change the pronunciation associated with specified range of text chunks
            public void SetSpeechStyle(TextPosition pos1, TextPosition pos2, SpeechStyle style)
            {
                // Same three-part split as SetTextFormat, but pos2 is never widened to the end.
                if (pos1 == null)
                {
                    pos1 = StartPositionOf();
                }

                if (pos2 == null)
                {
                    pos2 = EndPositionOf();
                }

                TextLine line1 = NthLine(pos1.LineIdx);

                if (line1 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.SetSpeechStyle");
                }

                if (pos1.LineIdx == pos2.LineIdx)
                {
                    // Special case -- both in same line
                    line1.SetSpeechStyle(pos1, pos2, style);
                    return;
                }

                TextLine line2 = NthLine(pos2.LineIdx);

                if (line2 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.SetSpeechStyle");
                }

                // Set from pos1 to end of line1
                line1.SetSpeechStyle(pos1, null, style);

                // Set any lines between line1 and line2
                for (int i = pos1.LineIdx + 1; i < pos2.LineIdx; i++)
                {
                    _lines[i].SetSpeechStyle(null, null,  style);
                }

                // Set from start of line2 to pos2
                line2.SetSpeechStyle(null, pos2, style);
            }

            public void ChangeTextFormatting(TextPosition pos1, TextPosition pos2,  TextFormatChange changeType, string face, float sz, AtomFontStyle style, Color clr)
            {
                if (pos1 == null)
                {
                    pos1 = StartPositionOf();
                }

                if (pos2 == null)
                {
                    pos2 = EndPositionOf();
                }
                else if (_textContent != null)
                {
                    // When the position after pos2 is the paragraph end, pos2 is moved to the end
                    // so that the end-of-paragraph chunk gets the same change. This step is
                    // skipped when there is no owning content.
                    if (_textContent.NextPosition(pos2) == EndPositionOf())
                    {
                        pos2 = EndPositionOf();
                    }
                }

                TextLine line1 = NthLine(pos1.LineIdx);

                if (line1 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.SetTextFormat");
                }

                if (pos1.LineIdx == pos2.LineIdx)
                {
                    // Special case -- both in same line
                    line1.ChangeTextFormatting(pos1, pos2, changeType, face, sz, style, clr);
                    return;
                }

                TextLine line2 = NthLine(pos2.LineIdx);

                if (line2 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.SetTextFormat");
                }

                // Set from pos1 to end of line1
                line1.ChangeTextFormatting(pos1, null, changeType, face, sz, style, clr);

                // Set any lines between line1 and line2
                for (int i = pos1.LineIdx + 1; i < pos2.LineIdx; i++)
                {
                    // Each line receives the same change type and values; how they apply to chunks
                    // is up to TextLine.
                    _lines[i].ChangeTextFormatting(null, null, changeType, face, sz, style, clr);
                }

                // Set from start of line2 to pos2
                line2.ChangeTextFormatting(null, pos2, changeType, face, sz, style, clr);
            }

        #endregion

        #region Top level paragraph formatting changes

            /// <summary>
            /// changes to new format
            /// </summary>
            public void SetParaFormat(ParaFormatting format)
            {
                // Replaces the formatting object without rewrapping, so a new indentation does not
                // reflow the lines until WrapFrom or RewrapAll runs.
                _formatting = format;
            }

            /// <param name="wrapped">indicates whether wrapping changed from bullet</param>
            public void SetBullet(bool doBullet, char bulletChar, out bool wrapped)
            {
                // With doBullet true and a bullet present, only the character changes. Turning a
                // bullet on indents by one horizontal tab. Turning it off clears the character and
                // outdents by one tab. Turning off when there is no bullet does nothing.
                wrapped = false;

                // A NoBulletChar argument becomes the default character, so a bullet cannot be
                // switched on without a character.
                if (bulletChar == TextContent.NoBulletChar)
                {
                    bulletChar = TextContent.DefaultBulletCharacter;
                }

                if (doBullet && _formatting.HasBullet)
                {
                    // only bulletChar may have changed, so just change it
                    _formatting.BulletChar = bulletChar;
                }
                else if (doBullet)
                {
                    _formatting.BulletChar = bulletChar;
                    wrapped = ChangeIndent(_textContent.HorzTabSize);
                    
                }
                else if (_formatting.HasBullet)
                {
                    _formatting.BulletChar = TextContent.NoBulletChar;
                    wrapped = ChangeIndent(-_textContent.HorzTabSize);
                }
            }

            private float MinLineWidth()
            {
                // Keeps the smallest allowable width over all lines; -1 is the sentinel and is
                // what is returned when there are no lines.
                float minWidth = -1;

                foreach (TextLine line in _lines)
                {
                    float w = _textContent.AllowableLineWidth(line);
                    if (minWidth < 0 || w < minWidth)
                    {
                        minWidth = w;
                    }
                }

                return minWidth;
            }

            // returns 'true' if indentation has effectively changed
            public bool ChangeIndent(float delta)
            {
                // For example, indentation 10 with delta -25 gives -15, which is clamped to 0. If
                // the result equals the current indentation, nothing is stored or rewrapped.
                float newIndent = _formatting.Indentation + delta;

                if (newIndent < 0)
                {
                    newIndent = 0;
                }

                if (newIndent == _formatting.Indentation)
                {
                    return false;
                }

                _formatting.Indentation = newIndent;
                // The result comes from WrapFrom, so it is false under NoWrap or when no line
                // moved, even though the new indentation has been stored.
                return WrapFrom(0);
            }

        #endregion

        #region External Paragraph informational functions

            // character at specified position (or empty string...that can't happen!)
            public string CharacterAt(TextPosition pos)
            {
                // pos must not be null. A line index outside the paragraph yields an empty string
                // rather than an exception.
                TextLine line = NthLine(pos.LineIdx);

                if (line == null)
                {
                    return string.Empty;
                }

                return line.CharacterAt(pos);
            }

            public TextFormatting TextFormatAt(TextPosition pos)
            {
                // Returns null instead of throwing for a line index outside the paragraph;
                // SpeechStyleAt does the same.
                TextLine line = NthLine(pos.LineIdx);

                if (line == null)
                {
                    return null;
                }
         
                return line.TextFormatAt(pos);
            }

            public SpeechStyle SpeechStyleAt(TextPosition pos)
            {
                TextLine line = NthLine(pos.LineIdx);

                if (line == null)
                {
                    return null;
                }

                return line.SpeechStyleAt(pos);
            }

        #endregion

        #region Get text under various formats, but no XML style markups

            // get all text from pos1 to pos2 (inclusive...use TextContent.NextPosition if you don't want to be confused)
            // use null to start, or end, or both for extremes
            public string GetText(TextPosition pos1, TextPosition pos2)
            {
                TextFormatting outFormat;
                SpeechStyle outStyle;

                // Plain text with no markup; the returned format and style are discarded.
                return GetText(null, null, pos1, pos2, GetTextType.Plain, false, false, false, out outFormat, out outStyle);
            }

            // get all the text from pos1 to pos2, using special markup syntax for each chunk
            // of uniformly formatted text
            public string GetSpeakingText(TextPosition pos1, TextPosition pos2)
            {
                TextFormatting outFormat;
                SpeechStyle outStyle;

                // Speaking text carries speech-style markup and is built by each line's
                // GetSpeakingText, chained across lines by GetText.
                return GetText(null, null, pos1, pos2, GetTextType.Speaking, false, false, false, out outFormat, out outStyle);
            }

            public float CalculateLineX(TextLine textLine)
            {
                float lineBegX;

                // Only the out value is used here: the line's starting x offset from the content.
                // The returned width is ignored.
                _textContent.AllowableLineWidth(textLine, out lineBegX);
                
                float lineWidth = textLine.GetWidth();
                float availableWidth = _maxWidth - this.Formatting.Indentation;
                float lineX;

                switch (Formatting.HorzJust)
                {
                    case HorizontalJust.Center:
                        lineX = (availableWidth - lineWidth ) / 2;
                        break;
                    case HorizontalJust.Right:
                        lineX = availableWidth - lineWidth;
                        break;
                    default:
                        lineX = 0;
                        break;
                }

                lineX += lineBegX;

                return lineX;
            }

        #endregion
        #region External Paragraph positional information

            public TextLine GetFirstLine()
            {
                if (_lines.Count == 0)
                {
                    return null;

                }

                return _lines[0];    
            }

            public TextLine GetLastLine()
            {
                if (_lines.Count == 0)
                {
                    return null;

                }

                return _lines[_lines.Count - 1];
            }

            public TextLine NthLine(int nth)
            {
                // Out-of-range indices give null; the editing methods turn that into an
                // ArgumentException.
                if (nth < 0 || nth >= _lines.Count)
                {
                    return null;
                }

                return _lines[nth];
            }

        #endregion
        #region External Paragraph inter-class transactions

            public string GetText(TextFormatting prevFormat,
                SpeechStyle prevStyle,
                TextPosition pos1, 
                TextPosition pos2, 
                GetTextType gtType, 
                bool includeFormatting, 
                bool includeCode, 
                bool includeSpeech, 
                out TextFormatting outFormat,
                out SpeechStyle outStyle)
            {
                // Null ends stand for the paragraph start and end, as in the wrappers above.
                if (pos1 == null)
                {
                    pos1 = StartPositionOf();
                }

                if (pos2 == null)
                {
                    pos2 = EndPositionOf();
                }

                TextLine line1 = NthLine(pos1.LineIdx);

                if (line1 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.GetTextHelper");
                }

                // Set before the same-line return so that every path assigns it.
                outFormat = null;

                if (pos1.LineIdx == pos2.LineIdx)
                {
                    // Special case -- both in same line
                    return GetLineText(line1, prevFormat, prevStyle, pos1, pos2, gtType, includeFormatting, includeCode, includeSpeech, out outFormat, out outStyle);
                }

                TextLine line2 = NthLine(pos2.LineIdx);

                if (line2 == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.GetTextHelper");
                }

                // Get text from pos1 to end of line1

                string sz = GetLineText(line1, prevFormat, prevStyle, pos1, null, gtType, includeFormatting, includeCode, includeSpeech, out outFormat, out outStyle);
                // The end state of each line is fed to the next line as its previous state, so
                // every line sees the format and style that the text before it ended with.
                prevFormat = outFormat;
                prevStyle = outStyle;

                // Get any lines between line1 and line2
                for (int i = pos1.LineIdx + 1; i < pos2.LineIdx; i++)
                {
                    sz += GetLineText(NthLine(i), prevFormat, prevStyle, null, null, gtType, includeFormatting, includeCode, includeSpeech, out outFormat, out outStyle);
                    prevFormat = outFormat;
                    prevStyle = outStyle;
                }

                // Get text from start of line2 to pos2
                sz += GetLineText(line2, prevFormat, prevStyle, null, pos2, gtType, includeFormatting, includeCode, includeSpeech, out outFormat, out outStyle);
                return sz;
            }

            // get the text of a single line according to the requested text type
            private string GetLineText(TextLine line,
                TextFormatting prevFormat,
                SpeechStyle prevStyle,
                TextPosition pos1,
                TextPosition pos2,
                GetTextType gtType,
                bool includeFormatting,
                bool includeCode,
                bool includeSpeech,
                out TextFormatting outFormat,
                out SpeechStyle outStyle)
            {
                // Markup types pass the previous format and style through and return the end
                // state. Plain returns null for both. Speaking chains only the speech style. Any
                // other type gives an empty string.
                switch (gtType)
                {
                    case GetTextType.TextMarkup:
                    case GetTextType.DocumentMarkup:
                        return line.GetText(prevFormat, prevStyle, pos1, pos2, gtType, includeFormatting, includeCode, includeSpeech, out outFormat, out outStyle);

                    case GetTextType.Plain:
                        outFormat = null;
                        outStyle = null;
                        return line.GetText(pos1, pos2);

                    case GetTextType.Speaking:
                        outFormat = null;
                        return line.GetSpeakingText(pos1, pos2, prevStyle, out outStyle);

                    default:
                        outFormat = null;
                        outStyle = null;
                        return "";
                }
            }

        #endregion
        #region External Paragraph enumeration interfaces

            public TextPosition StartPositionOf()
            {
                if (Lines.Count == 0 || Lines[0].Chunks.Count == 0)
                {
                    return null;

                }

                return new TextPosition(_textContent,
                    _textContent.Paragraphs.IndexOf(this),
                    0, 0, 0);
            }

            public TextPosition EndPositionOf()
            {
                if (Lines.Count == 0)
                {
                    return null;
                }

                TextLine lastLine = _lines[Lines.Count - 1];

                if (lastLine.Chunks.Count == 0)
                {
                    return null;
                }

                int chunkIdx;
                int inChunkIdx;

                // The last line reports its final chunk index and the in-chunk index that marks
                // the end.
                lastLine.GetLastChunkPos(out chunkIdx, out inChunkIdx);

                return new TextPosition(_textContent,
                    _textContent.Paragraphs.IndexOf(this),
                    _lines.Count - 1, chunkIdx, inChunkIdx);
            }

        #endregion
        #region Split/Join a paragraph

            // Split paragraph at specified position.  
            public Paragraph SplitAt(TextPosition pos)
            {
                TextLine selectedLine = NthLine(pos.LineIdx);

                if (selectedLine == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.SplitAt");
                }

                // Format and style are read before the line is split, while pos still addresses
                // the original chunk.
                TextFormatting textForm = TextFormatAt(pos);
                SpeechStyle speechStyle = SpeechStyleAt(pos);

                TextLine newLine = selectedLine.SplitAt(pos);

                // Append end of paragraph in old line -- this also takes care of potentially removing unwanted space at 
                // beginning or end of new lines resulting from this wrap also prevents getting two end of paragraph
                // Use formatting of current position to assign to new end of para chunk
                selectedLine.AppendEndOfPara(textForm, speechStyle);

                // Built from the split-off line, with this paragraph's content, formatting and
                // width.
                Paragraph answer = new Paragraph(this, newLine);

                // Move lines following the old line into the new paragraph
                while (_lines.Count > pos.LineIdx + 1)
                {
                    TextLine line = _lines[pos.LineIdx + 1];
                    line.OwningParagraph = answer;
                    answer.Lines.Add(line);
                    _lines.RemoveAt(pos.LineIdx + 1);
                }

                return answer;
            }

        #endregion
        #region Position markers

            public void EmbedPositionMarker(TextPosition pos, string name)
            {
                // The marker is stored on the chunk itself together with its in-chunk offset. It
                // therefore moves with the chunk when lines are rewrapped.
                ContentChunk chunk = ChunkAtPosition(pos);

                if (chunk == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.ChunkAtPosition");

                }
                
                chunk.MarkerName = name;
                chunk.MarkerIndex = pos.InChunkIdx;
            }

            public TextPosition ExtractPositionMarker(string name)
            {
                // Takes the first chunk in line and chunk order that carries the name. Clearing
                // the name means each marker can be extracted only once. Returns null if no chunk
                // has the name.
                ContentChunk chunk = ChunkFromMarkerName(name);

                if (chunk == null)
                {
                    return null;

                }

                TextPosition pos = new TextPosition(chunk, chunk.MarkerIndex);

                chunk.MarkerName = null;

                return pos;
            }

        #endregion
        #region Miscellaneous external functions

            /// <summary>
            /// resizes the entire paragraph, multiple rewrapping (and reorganizing lines) 
            /// if necessary
            /// </summary>
            /// <param name="newWd">desired new width</param>
            public void Resize(float newWd)
            {
                _maxWidth = newWd;
                RewrapAll();
            }

            public void RewrapAll()
            {
                // join all existing lines into one
                for (int i = 1; i < _lines.Count; i++)
                {
                    _lines[0].AppendLine(_lines[i]);
                }

                if (_lines.Count > 1)
                {
                    _lines.RemoveRange(1, _lines.Count - 1);
                }

                // rewrap from the start, redistributing to new lines
                WrapFrom(0);
            }

            public void Resymbolate(bool refetchSymbol)
            {
                // Every line is resymbolated even after one reports a change. Any change leads to
                // a full RewrapAll, not a wrap from the recorded index.
                int wrapFrom = -1;

                for (int i = 0; i < _lines.Count; i++)
                {
                    if (_lines[i].Resymbolate(refetchSymbol) && wrapFrom < 0)
                    {
                        wrapFrom = i;
                    }
                }

                if (wrapFrom >= 0)
                {
                    RewrapAll();
                }
            }

        #endregion

        #endregion
        #region Internal Paragraph Helper functions

            // forces a check of all lines from specified line forward... see TextLine::WrapFrom
            public bool WrapFrom(int lineIdx)
            {
                // Under NoWrap nothing is moved and false is returned.
                if (_textContent.NoWrap)
                {
                    return false;
                }

                TextLine line = NthLine(lineIdx);

                if (line == null)
                {
                    throw new ArgumentException("Bad position in Paragraph.WrapFrom");

                }

                // First merges this line with the next when the break between them falls inside a
                // word.
                bool changedSomething = TryJoinWithNext(lineIdx);
                // totalWidth is the width of the line being examined. After a split it is reduced
                // by the kept part's width rather than measured again.
                float totalWidth = line.GetWidth();
                bool checkAgain = false;

                while (lineIdx < _lines.Count)
                {
                    line = NthLine(lineIdx);

                    if (line == null)
                    {
                        break;
                    }

                    // After a pull-up or a step past a line that fits, the next line's width is
                    // unknown, so it is measured again.
                    if (checkAgain)
                    {
                        totalWidth = line.GetWidth();
                    }

                    float allowableWd = _textContent.AllowableLineWidth(line);

                    // Example: allowable 300 and width 450. The line is split at 300, and if the
                    // kept part is 280, the new next line is treated as 170 wide and checked on
                    // the next pass.
                    if (totalWidth > allowableWd && line.CanSplit())
                    {
                        TextLine breakAway = line.SplitAt(allowableWd);

                        if (breakAway == null)
                        {
                            // A null result means the line offered no split point, so wrapping
                            // stops there.
                            break;
                        }

                        lineIdx++;
                        _lines.Insert(lineIdx, breakAway);

                        totalWidth -= line.GetWidth();
                        checkAgain = false;
                        changedSomething = true;
                    }
                    else if (lineIdx == _lines.Count - 1)
                    {
                        break;
                    }
                    else if (totalWidth < allowableWd)
                    {
                        // try wrapping from next line...maxWd is reset to availableWd 
                        // because totalWidth is less than availableWidth
                        float extra = allowableWd - totalWidth;

                        TextLine nextLine = _lines[lineIdx + 1];
                        TextLine wrappedUp = nextLine.TryWrappingUp(extra);

                        checkAgain = true;

                        if (wrappedUp != null)
                        {
                            line.AppendLine(wrappedUp);

                            if (nextLine.Chunks.Count == 0)
                            {
                                _lines.RemoveAt(lineIdx + 1);
                            }

                            changedSomething = true;
                        }

                        lineIdx++;
                    }
                    else
                    {
                        checkAgain = true;
                        lineIdx++;
                    }
                }

                // True if any join, split or pull-up happened.
                return changedSomething;
            }

            private bool TryJoinWithNext(int idx)
            {
                // The last line has nothing to join with.
                if (idx >= _lines.Count - 1)
                {
                    return false;
                }

                TextLine firstLine = _lines[idx];
                TextLine secondLine = _lines[idx + 1];
                int chunkIdx = firstLine.Chunks.Count;

                // Joining needs chunks on both sides, and both boundary chunks must be real text
                // chunks.
                if (firstLine == null ||
                    chunkIdx == 0 ||
                    secondLine.Chunks.Count == 0 ||
                    !(TextContent.IsReallyTextChunk(firstLine.Chunks[chunkIdx-1])) ||
                    !(TextContent.IsReallyTextChunk(secondLine.Chunks[0])))
                {
                    return false;
                }

                TextChunk leftChunk = (TextChunk)firstLine.Chunks[chunkIdx-1];
                TextChunk rightChunk = (TextChunk)secondLine.Chunks[0];

                // Example: a line ending "hel" followed by a line starting "lo" is joined, while
                // "hel " or " lo" is left as it is.
                if (leftChunk.EndsWithSpace() || rightChunk.StartsWithSpace())
                {
                    return false;
                }

                firstLine.AppendLine(secondLine);
                _lines.RemoveAt(idx + 1);
                return true;
            }

            
            private ContentChunk ChunkAtPosition(TextPosition pos)
            {
                TextLine line = NthLine(pos.LineIdx);

                if (line == null)
                {
                    return null;

                }

                // NthChunk resolves the chunk index within the line.
                return line.NthChunk(pos.ChunkIdx);
            }

            private ContentChunk ChunkFromMarkerName(string name)
            {
                for (int i = 0; i < Lines.Count; i++)
                {
                    TextLine line = _lines[i];

                    for (int j = 0; j < line.Chunks.Count; j++)
                    {
                        ContentChunk chunk = line.Chunks[j];

                        // A null name never matches, because of the null check.
                        if (chunk.MarkerName != null &&
                            chunk.MarkerName == name)
                        {
                            return chunk;
                        }
                    }
                }

                return null;
            }

            internal void RemoveEndPara()
            {
                if (_lines.Count > 0)
                {
                    TextLine lastLine = _lines[Lines.Count - 1];
               
                    // Only an end-of-paragraph chunk is removed. Afterwards TextFormat and
                    // SpeechStyle read whatever chunk is last.
                    if (lastLine.Chunks.Count > 0 &&
                        lastLine.Chunks[lastLine.Chunks.Count - 1] is EndOfParaChunk)
                    {
                        lastLine.Chunks.RemoveAt(lastLine.Chunks.Count - 1);
                    }
                }
            }

            internal EndOfParaChunk GetEndChunk()
            {
                if (_lines.Count > 0)
                {
                    TextLine lastLine = _lines[Lines.Count - 1];

                    if (lastLine.Chunks.Count > 0)
                    {
                        // The as-cast gives null when the last chunk is not an end-of-paragraph
                        // chunk.
                        return (lastLine.Chunks[lastLine.Chunks.Count - 1] as EndOfParaChunk);
                    }
                }

                return null;
            }

            internal void SetEndParaFormat(TextFormatting format, SpeechStyle style)
            {
                EndOfParaChunk chunk = GetEndChunk();

                if (chunk != null)
                {
                    // A null format leaves the chunk's format alone, but the style is always
                    // assigned, even when it is null.
                    if (format != null)
                    {
                        chunk.TextFormat = format;
                    }
                    chunk.TheSpeechStyle = style;
                }
            }

            public int CharOffsetOf(TextPosition pos)
            {
                // Each chunk counts LastIndex()+1 characters. Example: chunks with LastIndex 4 and
                // 2 count 5 and 3, so chunk 1 at in-chunk 2 gives 5+2 = 7. A position that is
                // never reached gives the total length.
                int total = 0;

                for (int i = 0; i < _lines.Count; i++)
                {
                    TextLine line = _lines[i];

                    for (int j = 0; j < line.Chunks.Count; j++)
                    {
                        if (i == pos.LineIdx && j == pos.ChunkIdx)
                        {
                            return total + pos.InChunkIdx;
                        }

                        total += line.Chunks[j].LastIndex() + 1;
                    }
                }

                return total;
            }

            public TextPosition PositionFromOffset(int posOffset)
            {
                // This reverses CharOffsetOf by picking the first chunk whose last offset reaches
                // posOffset. With chunks of 5 and 3, offset 7 fails chunk 0 (0+4 < 7) and then
                // fits chunk 1 (5+2 >= 7), giving in-chunk 2. An offset past the end gives null.
                int total = 0;

                for (int i = 0; i < _lines.Count; i++)
                {
                    TextLine line = _lines[i];

                    for (int j = 0; j < line.Chunks.Count; j++)
                    {
                        ContentChunk chunk =line.Chunks[j];

                        if (total + chunk.LastIndex() >= posOffset)
                        {
                            return new TextPosition(_textContent,
                                _textContent.Paragraphs.IndexOf(this),
                                i, j, posOffset - total);
                        }

                        total += line.Chunks[j].LastIndex() + 1;
                    }
                }

                return null;
            }

            internal bool IsEmpty()
            {
                // Empty means no lines, or a single line with no chunks or only the
                // end-of-paragraph chunk. A second line always counts as non-empty.
                if (_lines.Count == 0)
                {
                    return true;
                }
                if (_lines.Count > 1)
                {
                    return false;
                }

                TextLine line = _lines[0];

                if (line.Chunks.Count == 0 || (line.Chunks.Count == 1 && line.Chunks[0] is EndOfParaChunk))
                {
                    return true;
                }

                return false;
            }

            // look for specified text in this paragraph, starting at relative position.
            internal bool Find(string srchText, bool bMatchCase, TextPosition startPos, TextPosition endPos, out TextPosition startMatch, out TextPosition endMatch)
            {
                if (startPos == null)
                {
                    startPos = StartPositionOf();
                }

                if (endPos == null)
                {
                    endPos = EndPositionOf();
                }

                // Searches the plain text between the two positions and maps the first hit back to
                // chunk positions.
                string text = GetText(startPos, endPos);

                if (!bMatchCase)
                {
                    // Only the paragraph text is lowercased. srchText is searched for as given, so
                    // a match without case needs srchText already in lower case.
                    text = text.ToLower();
                }

                int idx = text.IndexOf(srchText);

                if (idx < 0)
                {
                    startMatch = null;
                    endMatch = null;
                    return false;
                }

                GetMatchPositions(startPos, idx, srchText.Length, out startMatch, out endMatch);

                return true;
            }

            // Called by find to get position of match
            private void GetMatchPositions(TextPosition startPos, int idx, int len, out TextPosition startMatch, out TextPosition endMatch)
            {
                // Offsets count from startPos, so the first chunk starts at minus its in-chunk
                // index. Example: starting at 'd' in chunk "abcdef" with idx 1 and len 4 gives
                // offset -3. The start is found at 1-(-3) = 4 ('e'). The next chunk "ghij" starts
                // at 3, and since 3+4 >= 5 the end is 1+3-3 = 1 ('h'), inclusive.
                int textOffset = -(startPos.InChunkIdx);
                startMatch = null;

                for (int lineIdx = startPos.LineIdx; lineIdx < _lines.Count; lineIdx++)
                {
                    TextLine line = NthLine(lineIdx);

                    int j = (lineIdx == startPos.LineIdx) ? startPos.ChunkIdx : 0;

                    for (int chunkIdx = j; chunkIdx < line.Chunks.Count; chunkIdx++)
                    {
                        ContentChunk chunk = line.NthChunk(chunkIdx);
                        // Chunks whose text is null are skipped and add no length.
                        string text = chunk.GetText(-1, -1);

                        if (text != null)
                        {
                            int textLen = text.Length;

                            if (startMatch == null && textOffset + textLen > idx)
                            {
                                // Non-text chunks are matched as a whole, so their in-chunk index
                                // is 0.
                                int inChunkIdx = (chunk is TextChunk) ? idx - textOffset : 0;

                                startMatch = new TextPosition(_textContent,
                                    _textContent.Paragraphs.IndexOf(this),
                                    lineIdx, chunkIdx, inChunkIdx);
                            }

                            // if inclusive index is greater than or equal to exlusive index, we found the end
                            if (textOffset + textLen >= idx + len)
                            {
                                int inChunkIdx = (chunk is TextChunk) ? idx + (len - 1) - textOffset : 0;

                                endMatch = new TextPosition(_textContent,
                                    _textContent.Paragraphs.IndexOf(this),
                                    lineIdx, chunkIdx, inChunkIdx);

                                return;
                            }

                            textOffset += textLen;

                        }
                    }
                }

                // If the match runs past the last chunk, only the start is set.
                endMatch = null;
            }

        #endregion

        #region IDisposable Members

        ~Paragraph()
        {
            // The finalizer passes false, so lines, which are managed objects, are not touched
            // during finalization.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Once disposed explicitly, the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    for (int i = 0; i < _lines.Count; i++)
                    {
                        if (_lines[i] != null)
                        {
                            _lines[i].Dispose();
                        }
                    }

                    // After the lines are disposed, the list is emptied and its storage released.
                    _lines.Clear();
                    _lines.Capacity = 0;
                }

                _disposed = true;
            }
        }

        #endregion

        #region Internal Helpers

            internal void AppendEndPara(TextFormatting tf, SpeechStyle style)
            {
                // Ensures there is at least one line, creating the list if needed, and then
                // appends the end chunk to the last line.
                if (_lines == null || _lines.Count == 0)
                {
                    if (_lines == null)
                    {
                        _lines = new List<TextLine>();
                    }

                    _lines.Add(new TextLine(this, ""));
                }

                _lines[_lines.Count - 1].AppendEndOfPara(tf, style);
            }

        #endregion
    }
}
