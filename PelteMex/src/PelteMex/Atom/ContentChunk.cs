using System;
using PelteMex.Atom.Render;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// A run of a text line that has one text format and speech style: text, a symbol button,
    /// an image, a sound, the end of a paragraph and so on. A chunk holds LastIndex()+1 caret
    /// positions; one that is not text holds one, and its character is empty (an embedded object).
    /// It is measured through the renderer registered for its type.
    /// </summary>
    public abstract class ContentChunk : IDisposable
    {
        protected TextLine _parentTextLine;
        protected TextFormatting _format;
        protected SpeechStyle _speechStyle;
        private IContentChunkRenderer _renderer;
        private bool _drawSuppressed;

        /// <summary>
        /// A named place in this chunk that survives rewrapping (see Paragraph.EmbedPositionMarker).
        /// </summary>
        public string MarkerName;
        public int MarkerIndex;

        protected ContentChunk(TextLine line, TextFormatting format, SpeechStyle style)
        {
            _parentTextLine = line;
            _format = format;
            _speechStyle = style;
        }

        public TextLine OwningLine
        {
            get { return _parentTextLine; }
            set { _parentTextLine = value; }
        }

        public TextFormatting TextFormat
        {
            get { return _format; }
            set
            {
                _format = value;
                InvalidateCache();
            }
        }

        public SpeechStyle TheSpeechStyle
        {
            get { return _speechStyle; }
            set { _speechStyle = value; }
        }

        public bool DrawSuppressed => _drawSuppressed;

        public IContentChunkRenderer Renderer => _renderer ??= ContentChunkRendererFactory.Create(this);

        /// <summary>
        /// The device the owning content draws and measures with, if any.
        /// </summary>
        protected IAtomDC DC => _parentTextLine?.OwningParagraph?.OwningContent?.DC;

        public abstract ContentChunk DeepCopyOf();

        /// <summary>
        /// The chunk as markup, from index pos1 to pos2 inclusive (-1 for the whole chunk),
        /// preceded by the format tags that change prevFormat into its own when includeFormatting.
        /// </summary>
        public abstract string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2);

        public virtual string GetText(int pos1, int pos2)
        {
            return "";
        }

        public virtual string GetSpeakingText(int pos1, int pos2)
        {
            return GetText(pos1, pos2);
        }

        public virtual string CharacterAt(int idx)
        {
            return string.Empty;
        }

        public virtual int LastIndex()
        {
            return 0;
        }

        public virtual bool IsSelectable()
        {
            return false;
        }

        public virtual bool CanEvaluate()
        {
            return false;
        }

        public virtual void Evaluate()
        {
        }

        public virtual bool CanResize()
        {
            return false;
        }

        public virtual void Resize(float wd, float hgt)
        {
        }

        public virtual bool Resymbolate(bool refetchSymbol)
        {
            return false;
        }

        public void SuppressDraw(bool suppress)
        {
            _drawSuppressed = suppress;
        }

        public virtual float GetWidth()
        {
            return Renderer.GetWidth();
        }

        public virtual float GetLocalWidth()
        {
            return Renderer.GetLocalWidth();
        }

        public virtual float GetHeight()
        {
            return Renderer.GetHeight();
        }

        public float GetHeight(out float desc)
        {
            return Renderer.GetHeight(out desc);
        }

        public void InvalidateCache()
        {
            _renderer?.InvalidateCache();
        }

        public virtual void Dispose()
        {
        }
    }
}
