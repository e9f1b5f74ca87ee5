/*
 * Base render data shared by atom renderers: identity and parent ids, type name, visibility flags,
 * z-order and geometry. Its virtual Dispose is overridden by derived types to release the shapes
 * they hold. GenericAtomRenderData adds a brush, a pen, a font and optional text colours.
 */
using System;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    public class AtomRenderData : IDisposable
    {
        public string AtomId { get; set; }
        public string ParentAtomId { get; set; }

        public string AtomType { get; set; }

        /// <summary>
        /// Visible and Enabled default to true, so an atom is shown and active unless a renderer
        /// sets otherwise.
        /// </summary>
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool Hidden { get; set; }
        public int ZOrder { get; set; }

        public AtomRect Rect { get; set; }
        public AtomPointF Scale { get; set; }
        public float Rotation { get; set; }

        public AtomRect ClientRect { get; set; }

        public ThemeClipContent ClipContent { get; set; }

        public virtual void Dispose()
        {
        }

    }

    public class GenericAtomRenderData : AtomRenderData
    {
        public Brush Background { get; set; }
        public Pen Border { get; set; }

        public System.Drawing.Color? FontColor { get; set; }
        public System.Drawing.Color? FontBgColor { get; set; }

        public AtomFont Font { get; set; }
    }

}
