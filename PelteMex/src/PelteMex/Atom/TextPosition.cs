using System;

namespace PelteMex.Atom
{
    /// <summary>
    /// A place in a text content: the paragraph, the line in it, the chunk in the line and the
    /// character in the chunk. Positions order by those four indexes in turn; two positions are
    /// equal when all four match.
    /// </summary>
    public class TextPosition : IComparable<TextPosition>
    {
        public TextContent Content;
        public int ParaIdx;
        public int LineIdx;
        public int ChunkIdx;
        public int InChunkIdx;

        public TextPosition(TextContent content, int paraIdx, int lineIdx, int chunkIdx, int inChunkIdx)
        {
            Content = content;
            ParaIdx = paraIdx;
            LineIdx = lineIdx;
            ChunkIdx = chunkIdx;
            InChunkIdx = inChunkIdx;
        }

        /// <summary>
        /// The start of the content.
        /// </summary>
        public TextPosition(TextContent content) : this(content, 0, 0, 0, 0)
        {
        }

        public TextPosition(TextPosition pos) : this(pos.Content, pos.ParaIdx, pos.LineIdx, pos.ChunkIdx, pos.InChunkIdx)
        {
        }

        /// <summary>
        /// The position of a character in a chunk, found through the chunk's line and paragraph.
        /// </summary>
        public TextPosition(ContentChunk chunk, int idx)
        {
            TextLine line = chunk.OwningLine;
            Paragraph para = line.OwningParagraph;

            Content = para.OwningContent;
            ParaIdx = Content.Paragraphs.IndexOf(para);
            LineIdx = para.Lines.IndexOf(line);
            ChunkIdx = line.Chunks.IndexOf(chunk);
            InChunkIdx = idx;
        }

        public int CompareTo(TextPosition other)
        {
            if (other == null) return 1;
            if (ParaIdx != other.ParaIdx) return ParaIdx.CompareTo(other.ParaIdx);
            if (LineIdx != other.LineIdx) return LineIdx.CompareTo(other.LineIdx);
            if (ChunkIdx != other.ChunkIdx) return ChunkIdx.CompareTo(other.ChunkIdx);
            return InChunkIdx.CompareTo(other.InChunkIdx);
        }

        public static bool operator ==(TextPosition a, TextPosition b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.CompareTo(b) == 0;
        }

        public static bool operator !=(TextPosition a, TextPosition b) => !(a == b);

        // A null position sorts before any other.
        public static bool operator <(TextPosition a, TextPosition b) => Compare(a, b) < 0;
        public static bool operator >(TextPosition a, TextPosition b) => Compare(a, b) > 0;
        public static bool operator <=(TextPosition a, TextPosition b) => Compare(a, b) <= 0;
        public static bool operator >=(TextPosition a, TextPosition b) => Compare(a, b) >= 0;

        private static int Compare(TextPosition a, TextPosition b)
        {
            if (a is null) return b is null ? 0 : -1;
            return a.CompareTo(b);
        }

        public override bool Equals(object obj) => obj is TextPosition pos && this == pos;

        public override int GetHashCode() => HashCode.Combine(ParaIdx, LineIdx, ChunkIdx, InChunkIdx);

        public override string ToString() => ParaIdx + "." + LineIdx + "." + ChunkIdx + "." + InChunkIdx;
    }
}
