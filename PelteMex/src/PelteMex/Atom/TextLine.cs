/*
 * Holds one line as a list of chunks and does all character-level work on it: parsing and writing
 * markup, building speaking text, editing ranges, and wrapping. Most edits follow one path.
 * OffsetOf turns a TextPosition into a flat offset, BreakAt splits a text chunk so a chunk
 * boundary falls on that offset, the edit acts on whole chunks, JoinChunks merges neighbours that
 * match again, and PositionFromOffset turns the new offset back into a position. Positions are
 * built from the owning paragraph and its content, so any method that returns a position needs
 * both to be set. Wrapping moves chunks between lines with SplitAt(width), TryWrappingUp and
 * AppendLine.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Common.Base.DataTypes;
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.Atom
{
    /// <summary>
    /// One displayed line of a paragraph: a list of chunks. Edits address characters by the
    /// line's offset, where chunk i covers LastIndex()+1 offsets after the chunks before it.
    /// Ranges given as two positions include both ends; a null position is the line's start or end.
    /// </summary>
    public class TextLine : IDisposable
    {
        public Paragraph OwningParagraph;
        public List<ContentChunk> Chunks = new List<ContentChunk>();

        /// <summary>
        /// A line of the paragraph holding text (plain text in the paragraph's current format), or
        /// empty when text is null or empty.
        /// </summary>
        public TextLine(Paragraph para, string text)
        {
            OwningParagraph = para;
            if (!string.IsNullOrEmpty(text))
            {
                Chunks.Add(new TextChunk(this, para.TextFormat, para.SpeechStyle, text));
            }
        }

        /// <summary>
        /// Null when the line has no paragraph, as with a line made by DeepCopyOf.
        /// </summary>
        private TextContent Content => OwningParagraph?.OwningContent;

        public ContentChunk NthChunk(int nth)
        {
            // Negative or too-large indexes give null instead of throwing.
            return nth < 0 || nth >= Chunks.Count ? null : Chunks[nth];
        }

        public TextLine DeepCopyOf()
        {
            // The copy has no paragraph until the caller sets one; until then, PositionOf cannot
            // build positions for it.
            var copy = new TextLine(null, null);
            foreach (ContentChunk chunk in Chunks)
            {
                ContentChunk c = chunk.DeepCopyOf();
                c.OwningLine = copy;
                copy.Chunks.Add(c);
            }
            return copy;
        }

        #region Positions and offsets

        public void GetLastChunkPos(out int chunkIdx, out int inChunkIdx)
        {
            chunkIdx = Chunks.Count - 1;
            // An empty line gives chunk -1 and index 0, and an empty last chunk gives index 0
            // rather than -1.
            inChunkIdx = chunkIdx < 0 ? 0 : Math.Max(0, Chunks[chunkIdx].LastIndex());
        }

        private TextPosition PositionOf(int chunkIdx, int inChunkIdx)
        {
            TextContent content = Content;
            // The paragraph and line indexes are found by searching the lists on every call.
            return new TextPosition(content, content.Paragraphs.IndexOf(OwningParagraph),
                OwningParagraph.Lines.IndexOf(this), chunkIdx, inChunkIdx);
        }

        public TextPosition StartPositionOf()
        {
            return PositionOf(0, 0);
        }

        public TextPosition EndPositionOf()
        {
            int chunkIdx, inChunkIdx;
            GetLastChunkPos(out chunkIdx, out inChunkIdx);
            // The chunk index is kept at 0 or more, so an empty line's end is (0,0), the same as
            // its start.
            return PositionOf(Math.Max(0, chunkIdx), inChunkIdx);
        }

        private static int Size(ContentChunk chunk)
        {
            // A chunk's width in offsets: "abc" covers 3, and an empty text chunk covers 0.
            return chunk.LastIndex() + 1;
        }

        private int Length()
        {
            int total = 0;
            foreach (ContentChunk chunk in Chunks) total += Size(chunk);
            return total;
        }

        private int OffsetOf(TextPosition pos)
        {
            int total = 0;
            // With chunks "ab" and "cde", position (1,2) gives 2 + 2 = 4. A chunk index past the
            // end counts only the chunks that exist.
            for (int i = 0; i < pos.ChunkIdx && i < Chunks.Count; i++) total += Size(Chunks[i]);
            return total + pos.InChunkIdx;
        }

        private TextPosition PositionFromOffset(int offset)
        {
            for (int i = 0; i < Chunks.Count; i++)
            {
                int size = Size(Chunks[i]);
                // With chunks "ab" and "cde", offset 3 gives (1,1). Chunks of size 0 are passed
                // over, and a negative offset lands on index 0 of the first chunk that has a size.
                if (offset < size) return PositionOf(i, Math.Max(0, offset));
                offset -= size;
            }
            // An offset at or past the line's length gives the end position, which is the last
            // character, not one past it.
            return EndPositionOf();
        }

        /// <summary>
        /// Makes a chunk start at offset, splitting a text chunk if needed, and returns that
        /// chunk's index (Chunks.Count when offset is the line's length).
        /// </summary>
        private int BreakAt(int offset)
        {
            int start = 0;
            for (int i = 0; i < Chunks.Count; i++)
            {
                // An offset already on a boundary returns at once and splits nothing.
                if (offset == start) return i;
                int size = Size(Chunks[i]);
                if (offset < start + size)
                {
                    // Only a chunk covering two or more offsets can hold the offset strictly
                    // inside it, and it must be a TextChunk for this cast. With chunks "ab" and
                    // "cde", offset 3 splits "cde" into "c" and "de" and returns 2.
                    TextChunk text = (TextChunk)Chunks[i];
                    Chunks.Insert(i + 1, text.SplitAt(offset - start));
                    return i + 1;
                }
                start += size;
            }
            return Chunks.Count;
        }

        /// <summary>
        /// The chunk range [first, last) covering the offsets from pos1 to pos2 inclusive, split
        /// out of their chunks.
        /// </summary>
        private void BreakOut(TextPosition pos1, TextPosition pos2, out int first, out int last)
        {
            // pos2 is inclusive, so the end offset is one past it, and a null position means the
            // line's start or end. Splitting never shifts flat offsets, so the second BreakAt
            // still lands correctly after the first one has inserted a chunk.
            int off2 = pos2 == null ? Length() : OffsetOf(pos2) + 1;
            first = BreakAt(pos1 == null ? 0 : OffsetOf(pos1));
            last = BreakAt(off2);
        }

        /// <summary>
        /// Joins neighbouring plain text chunks of the same format and style.
        /// </summary>
        private void JoinChunks()
        {
            // i advances only when no join happened, so a run of three joinable chunks collapses
            // into one.
            for (int i = 0; i < Chunks.Count - 1; )
            {
                TextChunk left = Chunks[i] as TextChunk;
                if (left != null && left.CanJoin(Chunks[i + 1]))
                {
                    left.Join((TextChunk)Chunks[i + 1]);
                    Chunks.RemoveAt(i + 1);
                }
                else
                {
                    i++;
                }
            }
        }

        #endregion

        #region Editing

        public TextPosition InsertText(string text, TextPosition pos)
        {
            ContentChunk at = NthChunk(pos.ChunkIdx);
            // Past the last chunk, the paragraph's format is used and the style is null.
            TextFormatting format = at?.TextFormat ?? OwningParagraph.TextFormat;
            SpeechStyle style = at?.TheSpeechStyle;

            var chunks = new List<ContentChunk>();
            string rest = text;
            while (rest != null)
            {
                // Plain runs and tags alternate; the loop ends once ConsumeUpToTag leaves rest
                // null.
                string plain = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.AnyTag, true, ref rest);
                if (!string.IsNullOrEmpty(plain))
                {
                    // Each run gets its own copy of the format as changed by earlier format tags
                    // in the same text.
                    chunks.Add(new TextChunk(this, new TextFormatting(format), style, TextMarkupTag.Unescape(plain)));
                }

                if (rest == null)
                {
                    break;
                }

                TextMarkupTag tag = TextMarkupTag.ParseOne(ref rest);
                // format and style are passed by ref so that a format or speechStyle tag applies
                // to everything parsed after it in this text.
                ContentChunk chunk = ChunkFromTag(tag, ref format, ref style);
                if (chunk != null)
                {
                    chunks.Add(chunk);
                }
            }

            // The offset is taken before BreakAt. The parsed chunks then go in at the boundary in
            // their parsed order.
            int offset = OffsetOf(pos);
            int idx = BreakAt(offset);
            int inserted = 0;
            foreach (ContentChunk chunk in chunks)
            {
                Chunks.Insert(idx++, chunk);
                inserted += Size(chunk);
            }
            JoinChunks();

            // Joining may merge the new text into its neighbours, so the result is found by
            // offset, not by chunk index. For example, inserting "xy" at offset 2 returns the
            // position at offset 4, the character just after the insert.
            return PositionFromOffset(offset + inserted);
        }

        /// <summary>
        /// The chunk a markup tag stands for, or null for a tag that changes the format or style
        /// of what follows.
        /// </summary>
        private ContentChunk ChunkFromTag(TextMarkupTag tag, ref TextFormatting format, ref SpeechStyle style)
        {
            // Apply works on a copy, so a tag that is not a format tag leaves format untouched;
            // the copy also becomes the format of the chunk made below.
            TextFormatting f = new TextFormatting(format);
            if (f.Apply(tag))
            {
                format = f;
                return null;
            }

            switch (tag.TagType)
            {
                case TextMarkupTagType.SpeechStyle:
                    // Chunks parsed later in the same insert take this style through the ref
                    // parameter.
                    style = SpeechStyle.FromTag(tag);
                    return new SpeechStyleChunk(this, f, style);
                case TextMarkupTagType.Sound:
                    return new SoundChunk(this, f, style, tag.StringValue);
                case TextMarkupTagType.Slot:
                    return new SlotChunk(this, f, style, tag.SlotName, tag.StringValue);
                case TextMarkupTagType.Button:
                    return new SymButtonChunk(this, f, style, tag.Attribute("label"), SymbolFromTag(tag),
                        tag.Attribute("sound"), tag.Attribute("speech"), tag.Attribute("height").Int(-1));
                case TextMarkupTagType.SlotButton:
                    return new SlotButtonChunk(this, f, style, tag.Attribute("label"), SymbolFromTag(tag), tag.SlotName, tag.StringValue);
                case TextMarkupTagType.Tab:
                    return new TabChunk(this, f, style);
                case TextMarkupTagType.Code:
                    return new CodeChunk(this, f, style, tag.StringValue);
                case TextMarkupTagType.Silence:
                    return new SilenceChunk(this, f, style, tag.IntValue);
                case TextMarkupTagType.SpeechEffect:
                    return new SpeechEffectChunk(this, f, style, tag.StringValue);
                case TextMarkupTagType.KeyboardKey:
                    return new KeyChunk(this, f, style);
                case TextMarkupTagType.Image:
                    return new ImageChunk(this, f, style, SymbolFromTag(tag), tag.Attribute("width").Int(0), tag.Attribute("height").Int(0));
                case TextMarkupTagType.Atom:
                    Atom atom = AtomChunk.DecodeMarkup(tag, Content?.Owner);
                    // A tag that decodes to no atom makes no chunk.
                    return atom == null ? null : new AtomChunk(this, f, style, atom, Content.Owner);
                case TextMarkupTagType.VerticalJust:
                    if (Content != null)
                    {
                        // A vertical-justify tag changes the whole content and makes no chunk;
                        // with no content it has no effect.
                        Content.VJust = TextConverter.Enum(tag.StringValue, VerticalJust.Top);
                    }
                    return null;
                default:
                    return null;
            }
        }

        private static SymbolReference SymbolFromTag(TextMarkupTag tag)
        {
            string id = tag.Attribute("symbol");
            // No symbol attribute means no reference; sense defaults to 0, the value the encoder
            // leaves out.
            return string.IsNullOrEmpty(id) ? null : new SymbolReference(id, tag.Attribute("sense").Int(0));
        }

        internal TextPosition InsertChunk(ContentChunk chunk, TextPosition pos)
        {
            int offset = OffsetOf(pos);
            chunk.OwningLine = this;
            if (chunk.TextFormat == null)
            {
                // A chunk without a format takes the format of the chunk at pos, which is null
                // when pos is past the last chunk.
                chunk.TextFormat = NthChunk(pos.ChunkIdx)?.TextFormat;
            }
            Chunks.Insert(BreakAt(offset), chunk);
            // The returned position is the offset just after the new chunk.
            return PositionFromOffset(offset + Size(chunk));
        }

        public void DeleteText(TextPosition pos1, TextPosition pos2)
        {
            int first, last;
            BreakOut(pos1, pos2, out first, out last);
            // Each chunk is disposed before it is removed. pos2 is inclusive: deleting (0,0) to
            // (0,1) in "abcd" splits it into "ab" and "cd" and removes "ab".
            for (int i = first; i < last; i++)
            {
                Chunks[i].Dispose();
            }
            Chunks.RemoveRange(first, last - first);
            JoinChunks();
        }

        public void SetTextFormat(TextPosition pos1, TextPosition pos2, TextFormatting format)
        {
            // Each chunk gets its own copy of format; equal formats still rejoin, because CanJoin
            // compares them with SameAs.
            ForRange(pos1, pos2, chunk => chunk.TextFormat = new TextFormatting(format));
        }

        public void SetSpeechStyle(TextPosition pos1, TextPosition pos2, SpeechStyle style)
        {
            // All chunks in the range get the same style instance, which lets them rejoin, since
            // CanJoin compares styles by reference.
            ForRange(pos1, pos2, chunk => chunk.TheSpeechStyle = style);
        }

        public void ChangeTextFormatting(TextPosition pos1, TextPosition pos2, TextFormatChange changeType, string face, float sz, AtomFontStyle style, Color clr)
        {
            ForRange(pos1, pos2, chunk =>
            {
                var tf = new TextFormatting(chunk.TextFormat);
                // Flags combine in this order, so SetSize wins over ChangeSize. ChangeSize adds sz
                // with a floor of 1: size 10 with sz -12 gives 1. SetColor and SetBackgroundColor
                // both use clr.
                if ((changeType & TextFormatChange.ChangeSize) != 0) tf.FontDescr.PtSize = Math.Max(1, tf.FontDescr.PtSize + sz);
                if ((changeType & TextFormatChange.SetSize) != 0) tf.FontDescr.PtSize = sz;
                if ((changeType & TextFormatChange.SetFace) != 0) tf.FontDescr.Name = face;
                if ((changeType & TextFormatChange.AddStyle) != 0) tf.FontDescr.SetStyleAttribute(style, true);
                if ((changeType & TextFormatChange.RemoveStyle) != 0) tf.FontDescr.SetStyleAttribute(style, false);
                if ((changeType & TextFormatChange.SetColor) != 0) tf.TheColor = clr;
                if ((changeType & TextFormatChange.SetBackgroundColor) != 0) tf.BackgroundColor = clr;
                chunk.TextFormat = tf;
            });
        }

        private void ForRange(TextPosition pos1, TextPosition pos2, Action<ContentChunk> change)
        {
            int first, last;
            BreakOut(pos1, pos2, out first, out last);
            for (int i = first; i < last; i++)
            {
                change(Chunks[i]);
            }
            JoinChunks();
        }

        internal void AppendEndOfPara(TextFormatting tf, SpeechStyle style)
        {
            // Adds at most one end-of-paragraph chunk, and only at the end.
            if (Chunks.Count == 0 || !(Chunks[Chunks.Count - 1] is EndOfParaChunk))
            {
                Chunks.Add(new EndOfParaChunk(this, tf, style));
            }
        }

        /// <summary>
        /// Moves the chunks of line to the end of this one.
        /// </summary>
        public void AppendLine(TextLine line)
        {
            foreach (ContentChunk chunk in line.Chunks)
            {
                // Chunks are moved, not copied; line is left empty but is not disposed.
                chunk.OwningLine = this;
                Chunks.Add(chunk);
            }
            line.Chunks.Clear();
            JoinChunks();
        }

        /// <summary>
        /// Cuts the line before pos; the returned line holds the rest.
        /// </summary>
        public TextLine SplitAt(TextPosition pos)
        {
            // BreakAt puts a boundary at pos, so the character at pos becomes the first one of the
            // returned line.
            return SplitOff(BreakAt(OffsetOf(pos)));
        }

        private TextLine SplitOff(int chunkIdx)
        {
            // The new line refers to the same paragraph but is not added to its Lines here.
            var line = new TextLine(OwningParagraph, null);
            for (int i = chunkIdx; i < Chunks.Count; i++)
            {
                Chunks[i].OwningLine = line;
                line.Chunks.Add(Chunks[i]);
            }
            Chunks.RemoveRange(chunkIdx, Chunks.Count - chunkIdx);
            return line;
        }

        public bool Resymbolate(bool refetchSymbol)
        {
            bool changed = false;
            foreach (ContentChunk chunk in Chunks)
            {
                // |= makes every chunk resymbolate; a short-circuiting || would stop at the first
                // chunk that changed.
                changed |= chunk.Resymbolate(refetchSymbol);
            }
            return changed;
        }

        #endregion

        #region Wrapping

        public float GetWidth()
        {
            float width = 0;
            foreach (ContentChunk chunk in Chunks) width += chunk.GetWidth();
            return width;
        }

        public float GetHeight()
        {
            float height = 0;
            // The line's height is its tallest chunk, while its width is the sum of all chunk
            // widths.
            foreach (ContentChunk chunk in Chunks) height = Math.Max(height, chunk.GetHeight());
            return height;
        }

        /// <summary>
        /// The line's height, and in descent the most any chunk reaches below the baseline.
        /// </summary>
        public float GetHeightAndDescent(out float descent)
        {
            descent = 0;
            foreach (ContentChunk chunk in Chunks)
            {
                float desc;
                // Only the descent is kept from this call; the height comes from GetHeight.
                chunk.GetHeight(out desc);
                descent = Math.Max(descent, desc);
            }
            return GetHeight();
        }

        public bool CanSplit()
        {
            // A single chunk can be split only if it is plain text with two or more characters.
            return Chunks.Count > 1 || (Chunks.Count == 1 && TextContent.IsReallyTextChunk(Chunks[0]) && Chunks[0].LastIndex() > 0);
        }

        /// <summary>
        /// Cuts off what does not fit in width, breaking after a word where one fits, else inside
        /// the first word. Returns the line cut off, or null if nothing could be cut.
        /// </summary>
        public TextLine SplitAt(float width)
        {
            float x = 0;
            for (int i = 0; i < Chunks.Count; i++)
            {
                ContentChunk chunk = Chunks[i];
                float w = chunk.GetWidth();
                // An end-of-paragraph chunk always stays on the line, even past the width.
                if (x + w <= width || chunk is EndOfParaChunk)
                {
                    x += w;
                    continue;
                }

                if (TextContent.IsReallyTextChunk(chunk))
                {
                    TextChunk text = (TextChunk)chunk;
                    IAtomDC dc = Content?.DC;
                    // idx is where the renderer breaks the text within the remaining width; 0 or
                    // less is treated as no break point.
                    int idx = chunk.Renderer.SplitAt(dc, text.UnicodeText.Text, text.TextFormat.FontDescr, width - x);
                    if (idx <= 0 && i == 0)
                    {
                        // When nothing fits in the line's first chunk, a break inside the word of
                        // at least one character is taken, so the line never ends up empty.
                        idx = Math.Max(1, chunk.Renderer.SplitAtExact(dc, text.UnicodeText.Text, text.TextFormat.FontDescr, width - x));
                    }
                    // The part after idx becomes a new chunk, which starts the returned line.
                    if (idx > 0 && idx < text.UnicodeText.Length)
                    {
                        Chunks.Insert(i + 1, text.SplitAt(idx));
                        return SplitOff(i + 1);
                    }
                    if (idx >= text.UnicodeText.Length)
                    {
                        // The whole chunk fits by the renderer's measure, so the cut goes after
                        // it, or nothing is cut when it is last.
                        return i + 1 < Chunks.Count ? SplitOff(i + 1) : null;
                    }
                }

                if (i == 0)
                {
                    // the first chunk goes on this line even when it does not fit
                    return Chunks.Count > 1 && !(Chunks[1] is EndOfParaChunk) ? SplitOff(1) : null;
                }

                // A later chunk that neither fits nor splits moves whole to the cut-off line,
                // along with everything after it.
                return SplitOff(i);
            }

            // Everything fitted, so there is nothing to cut.
            return null;
        }

        /// <summary>
        /// Takes from the start of this line the whole words that fit in extra width, as a line to
        /// append to the previous one; null when none fits.
        /// </summary>
        public TextLine TryWrappingUp(float extra)
        {
            float x = 0;
            int taken = 0;
            for (; taken < Chunks.Count; taken++)
            {
                ContentChunk chunk = Chunks[taken];
                float w = chunk.GetWidth();
                // Whole chunks that fit in the width still free on the previous line are taken
                // first.
                if (x + w <= extra)
                {
                    x += w;
                    continue;
                }

                if (TextContent.IsReallyTextChunk(chunk))
                {
                    TextChunk text = (TextChunk)chunk;
                    int idx = chunk.Renderer.SplitAt(Content?.DC, text.UnicodeText.Text, text.TextFormat.FontDescr, extra - x);
                    // A text chunk that does not fit is cut after its last fitting word, and the
                    // first part is taken; any other chunk that does not fit ends the loop.
                    if (idx > 0 && idx < text.UnicodeText.Length)
                    {
                        Chunks.Insert(taken + 1, text.SplitAt(idx));
                        taken++;
                    }
                }
                break;
            }

            if (taken == 0)
            {
                return null;
            }

            // Three moves follow: the chunks not taken go to rest, the taken ones move from this
            // line into wrapped, and rest comes back into this line. The line object keeps its
            // place while losing its head.
            TextLine rest = SplitOff(taken);
            var wrapped = new TextLine(OwningParagraph, null);
            wrapped.AppendLine(this);
            AppendLine(rest);
            return wrapped;
        }

        #endregion

        #region Reading

        public string CharacterAt(TextPosition pos)
        {
            ContentChunk chunk = NthChunk(pos.ChunkIdx);
            // A position past the chunks reads as empty.
            return chunk == null ? string.Empty : chunk.CharacterAt(pos.InChunkIdx);
        }

        public TextFormatting TextFormatAt(TextPosition pos)
        {
            return NthChunk(pos.ChunkIdx)?.TextFormat;
        }

        public SpeechStyle SpeechStyleAt(TextPosition pos)
        {
            return NthChunk(pos.ChunkIdx)?.TheSpeechStyle;
        }

        /// <summary>
        /// Calls read for each chunk in the range with the part of it (first and last index) inside.
        /// </summary>
        private void ReadRange(TextPosition pos1, TextPosition pos2, Action<ContentChunk, int, int> read)
        {
            int c1 = pos1 == null ? 0 : pos1.ChunkIdx;
            // pos2's chunk index is clamped to the last chunk.
            int c2 = pos2 == null ? Chunks.Count - 1 : Math.Min(pos2.ChunkIdx, Chunks.Count - 1);
            for (int i = c1; i <= c2; i++)
            {
                // Only the first and last chunks get real bounds; -1 tells a chunk to read from
                // its start or to its end, as TextChunk.GetText does.
                int a = pos1 != null && i == c1 ? pos1.InChunkIdx : -1;
                int b = pos2 != null && i == c2 ? pos2.InChunkIdx : -1;
                read(Chunks[i], a, b);
            }
        }

        public string GetText(TextPosition pos1, TextPosition pos2)
        {
            var sb = new StringBuilder();
            ReadRange(pos1, pos2, (chunk, a, b) => sb.Append(chunk.GetText(a, b)));
            return sb.ToString();
        }

        public string GetText(TextFormatting prevFormat, SpeechStyle prevStyle, TextPosition pos1, TextPosition pos2,
            GetTextType gtType, bool includeFormatting, bool includeCode, bool includeSpeech,
            out TextFormatting outFormat, out SpeechStyle outStyle)
        {
            var sb = new StringBuilder();
            TextFormatting format = prevFormat;
            SpeechStyle style = prevStyle;
            ReadRange(pos1, pos2, (chunk, a, b) =>
            {
                // Speech style chunks are skipped unless asked for.
                if (chunk is SpeechStyleChunk && !includeSpeech)
                {
                    return;
                }
                if (chunk is CodeChunk && !includeCode)
                {
                    // Without includeCode, a code chunk is written as escaped plain text instead
                    // of markup.
                    sb.Append(TextChunk.Escape(chunk.GetText(a, b)));
                    return;
                }
                // Format tags are written relative to the last format written, so only changes
                // appear; a chunk without a format writes no format tags.
                sb.Append(chunk.GetMarkedUpText(format, includeFormatting && chunk.TextFormat != null, a, b));
                // An end-of-paragraph chunk's format is not carried forward, so the next chunk
                // still compares against the last real text.
                if (chunk.TextFormat != null && !(chunk is EndOfParaChunk))
                {
                    format = chunk.TextFormat;
                }
                style = chunk.TheSpeechStyle;
            });
            // The caller passes these as prevFormat and prevStyle for the next line, so tags are
            // not repeated across lines.
            outFormat = format;
            outStyle = style;
            return sb.ToString();
        }

        /// <summary>
        /// The text for the speech engine, with the engine's tags where the speech style changes.
        /// </summary>
        public string GetSpeakingText(TextPosition pos1, TextPosition pos2, SpeechStyle prevStyle, out SpeechStyle outStyle)
        {
            var sb = new StringBuilder();
            SpeechStyle style = prevStyle;
            // With StripSpeech set, no engine tags are written, but the style is still tracked.
            bool strip = Content != null && Content.StripSpeech;
            ReadRange(pos1, pos2, (chunk, a, b) =>
            {
                // Styles are compared by reference. On a change, the old style's closing tags come
                // before the new style's opening tags; going from a spelled style to null gives
                // {:endspell}{:reset}. A style that sets nothing writes no tags.
                if (!strip && chunk.TheSpeechStyle != style)
                {
                    if (style != null && style.AnyStyles()) sb.Append(style.GetSpeakingEndMarkup());
                    if (chunk.TheSpeechStyle != null && chunk.TheSpeechStyle.AnyStyles()) sb.Append(chunk.TheSpeechStyle.GetSpeakingMarkup());
                }
                style = chunk.TheSpeechStyle;
                sb.Append(chunk.GetSpeakingText(a, b));
            });
            outStyle = style;
            return sb.ToString();
        }

        /// <summary>
        /// The position at x from the line's start: the character whose left half holds x. Past the
        /// end it is the last position, or null unless bClosest.
        /// </summary>
        public TextPosition PosFromX(float x, bool bClosest, out ContentChunk chunk, out float offX)
        {
            float left = 0;
            for (int i = 0; i < Chunks.Count; i++)
            {
                chunk = Chunks[i];
                float w = chunk.GetWidth();
                if (x < left + w)
                {
                    offX = x - left;
                    // Chunks with two or more positions ask their renderer. A single-position
                    // chunk moves to the next chunk when x falls in its right half, unless it is
                    // the last chunk.
                    int idx = chunk.LastIndex() > 0 ? chunk.Renderer.IndexFromX(offX) : (offX > w / 2 && i + 1 < Chunks.Count ? -1 : 0);
                    if (idx < 0)
                    {
                        chunk = Chunks[i + 1];
                        return PositionOf(i + 1, 0);
                    }
                    // The renderer's index is clamped to the chunk's last index.
                    return PositionOf(i, Math.Min(idx, chunk.LastIndex()));
                }
                left += w;
            }

            // Past every chunk, the last chunk is reported with offX 0; an empty line reports
            // null.
            chunk = Chunks.Count > 0 ? Chunks[Chunks.Count - 1] : null;
            offX = 0;
            return bClosest || x < 0 ? EndPositionOf() : null;
        }

        public float XFromPos(TextPosition pos)
        {
            float x = 0;
            for (int i = 0; i < pos.ChunkIdx && i < Chunks.Count; i++) x += Chunks[i].GetWidth();
            ContentChunk chunk = NthChunk(pos.ChunkIdx);
            if (chunk != null && pos.InChunkIdx > 0)
            {
                // Index 0 is the chunk's left edge, so the renderer is asked only about later
                // indexes.
                x += chunk.Renderer.XFromIndex(pos.InChunkIdx);
            }
            return x;
        }

        #endregion

        public void Dispose()
        {
            // Only chunks the line still holds are disposed; chunks already moved out by
            // AppendLine or SplitOff are left alone.
            foreach (ContentChunk chunk in Chunks) chunk.Dispose();
            Chunks.Clear();
        }
    }
}
