/*
 * Value types for drawn shapes, each reporting its ShapeDrawType, plus a Pen that carries an
 * optional colour, width and line style. ShapeDrawer records drawing calls as these shapes in call
 * order, expanding a DrawingPath into several shapes through DrawingPathDrawer, and hands out its
 * list. Only ImageDrawShape does work in Dispose, and it also counts references on its image
 * proxy.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Themes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using RectangleF = System.Drawing.RectangleF;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Either Outline or Fill may be null; the overloads taking only a pen or only a brush pass
    /// null for the other.
    /// </summary>
    public class EllipseDrawShape : IDrawShape
    {
        public ShapeDrawType Type => ShapeDrawType.Ellipse;

        public AtomRectF Rect { get; set; }

        public Brush Fill { get; }
        public Pen Outline { get; }

        public EllipseDrawShape(RectangleF rect, Pen outline)
            : this(rect, outline, null)
        {
        }

        public EllipseDrawShape(RectangleF rect, Brush brush)
            : this(rect, null, brush)
        {
        }

        public EllipseDrawShape(RectangleF rect, Pen outline, Brush fill)
        {
            // Rect is an AtomRectF, so the RectangleF argument goes through an implicit
            // conversion.
            Rect = rect;
            Outline = outline;
            Fill = fill;
        }

        public EllipseDrawShape(float x, float y, float width, float height, Pen outline)
            : this(x, y, width, height, outline, null)
        {
        }

        public EllipseDrawShape(float x, float y, float width, float height, Brush brush)
            : this(x, y, width, height, null, brush)
        {
        }

        public EllipseDrawShape(float x, float y, float width, float height, Pen outline, Brush fill)
        {
            Rect = new RectangleF(x, y, width, height);
            Outline = outline;
            Fill = fill;
        }

        #region IDispose

        /// <summary>
        /// Holds no resources, so Dispose has nothing to release.
        /// </summary>
        public void Dispose()
        {
            
        }

        #endregion
    }

    public class ImageDrawShape : IDrawShape
    {
        #region Private fields

        /// <summary>
        /// The shape holds one reference on the proxy stored here, managed through ImageSrc.
        /// </summary>
        private AtlasCore.NetStandard.Atom.Render.RefCountedImageProxy _imageSrc;

        #endregion

        public ShapeDrawType Type => ShapeDrawType.Image;

        public AtlasCore.NetStandard.Atom.Render.RefCountedImageProxy ImageSrc
        {
            get => _imageSrc;
            set
            {
                // Assigning the instance already held changes no count. Otherwise the old proxy
                // loses a reference and the new one gains one, and null is skipped on either side.
                if (!ReferenceEquals(_imageSrc, value))
                {
                    _imageSrc?.RemoveRef();
                    _imageSrc = value;
                    _imageSrc?.AddRef();
                }
            }
        }

        public AtomRectF Rect { get; set; }

        public bool Disabled { get; set; }
        public bool ImageChanged { get; set; } = true;

        public void Dispose()
        {
            // Goes through the getter, so a shape with no image does nothing here.
            ImageSrc?.Dispose();
        }
    }

    public class LineDrawShape : IDrawShape
    {
        public ShapeDrawType Type => ShapeDrawType.Line;

        /// <summary>
        /// The colour-only form gets a Pen of width 1 in the Smooth style.
        /// </summary>
        public LineDrawShape(AtomPointF start, AtomPointF end, System.Drawing.Color color)
            : this(start, end, new Pen(color))
        {
        }

        public LineDrawShape(float x1, float y1, float x2, float y2, Pen pen)
            : this(new AtomPointF(x1, y1), new AtomPointF(x2, y2), pen)
        {
        }

        public LineDrawShape(AtomPointF start, AtomPointF end, Pen pen)
        {
            Start = start;
            End = end;
            Pen = pen;
        }

        public AtomPointF Start { get; set; }
        public AtomPointF End { get; set; }
        public Pen Pen { get; set; }

        #region IDispose

        public void Dispose()
        {
        }

        #endregion
    }

    /// <summary>
    /// DrawingPathDrawer builds these: Path holds the SVG-style command text for one run, and
    /// Bounds holds the union of its parts' bounds, or an empty rectangle if no part had bounds.
    /// </summary>
    public class PathDrawShape : IDrawShape
    {
        public ShapeDrawType Type => ShapeDrawType.Path;

        public PathDrawShape(string path, Pen outline, Brush fill, AtomRectF bounds)
        {
            Path = path;
            Outline = outline;
            Fill = fill;
            Bounds = bounds;
        }

        public string Path { get; }
        public Pen Outline { get; }
        public Brush Fill { get; }
        public AtomRectF Bounds { get; }

        #region IDispose

        public void Dispose()
        {
        }

        #endregion
    }

    /// <summary>
    /// Shadows System.Drawing.Pen in this file through the alias; a null Color is allowed.
    /// </summary>
    public class Pen
    {
        public Pen(System.Drawing.Color? color, float width = 1, ThemeLineStyle lineStyle = ThemeLineStyle.Smooth)
        {
            Color = color;
            Width = width;
            LineStyle = lineStyle;
        }

        public System.Drawing.Color? Color { get; set; }
        public float Width { get; set; }
        public ThemeLineStyle LineStyle { get; set; }
    }

    /// <summary>
    /// As with ellipses, Outline or Fill may be null; the two-argument constructors leave the other
    /// one unset.
    /// </summary>
    public class RectDrawShape : IDrawShape
    {
        public ShapeDrawType Type => ShapeDrawType.Rectangle;

        public RectDrawShape(AtomRectF rect, Pen outline)
            : this(rect, outline, null)
        {
        }

        public RectDrawShape(AtomRectF rect, Brush fill)
            : this(rect, null, fill)
        {
        }

        public RectDrawShape(AtomRectF rect, Pen outline, Brush fill)
        {
            Rect = rect;
            Outline = outline;
            Fill = fill;
        }

        /// <summary>
        /// Fill and Outline are made only for colours that are given. Passing only a Red
        /// outlineColor gives a Red pen of width 1 and a null Fill; passing only the rect leaves
        /// both null.
        /// </summary>
        public RectDrawShape(
            AtomRectF rect,
            System.Drawing.Color? fillColor = null,
            System.Drawing.Color? outlineColor = null,
            float outlineWidth = 1)
        {
            Rect = rect;
            if (fillColor.HasValue)
            {
                Fill = new Brush(fillColor.Value);
            }

            if (outlineColor.HasValue)
            {
                Outline = new Pen(outlineColor.Value, outlineWidth);
            }
        }

        public AtomRectF Rect { get; set; }
        public Pen Outline { get; set; }
        public Brush Fill { get; set; }

        #region IDispose

        public void Dispose()
        {
        }

        #endregion
    }

    public class ShapeDrawer
    {
        /// <summary>
        /// Shapes are kept in the order the Draw methods are called.
        /// </summary>
        private readonly List<IDrawShape> _shapeData = new List<IDrawShape>();

        public void DrawLine(PointF start, PointF end, System.Drawing.Color color)
        {
            // PointF is turned into AtomPointF by implicit conversion.
            _shapeData.Add(new LineDrawShape(start, end, color));
        }

        public void DrawLine(PointF start, PointF end, Pen pen)
        {
            _shapeData.Add(new LineDrawShape(start, end, pen));
        }

        public void DrawLine(float x1, float y1, float x2, float y2, Pen pen)
        {
            _shapeData.Add(new LineDrawShape(x1, y1, x2, y2, pen));
        }

        public void DrawText(string text, RectangleF rect, System.Drawing.Color fill)
        {
            // This overload leaves Font null.
            _shapeData.Add(new TextDrawShape {Text = text, Rect = rect, TextColor = fill});
        }

        public void DrawText(string text, AtomFont font, RectangleF rect, System.Drawing.Color fill)
        {
            _shapeData.Add(new TextDrawShape {Text = text, Rect = rect, TextColor = fill, Font = font});
        }

        public void DrawRect(RectangleF rect, Pen outline)
        {
            _shapeData.Add(new RectDrawShape(rect, outline));
        }

        public void DrawRect(RectangleF rect, Brush fill)
        {
            _shapeData.Add(new RectDrawShape(rect, fill));
        }

        public void DrawRect(RectangleF rect, Pen outline, Brush fill)
        {
            _shapeData.Add(new RectDrawShape(rect, outline, fill));
        }

        public void DrawEllipse(RectangleF rect, Pen outline)
        {
            _shapeData.Add(new EllipseDrawShape(rect, outline));
        }

        public void DrawEllipse(RectangleF rect, Brush fill)
        {
            _shapeData.Add(new EllipseDrawShape(rect, fill));
        }

        public void DrawEllipse(System.Drawing.RectangleF rect, Pen outline, Brush fill)
        {
            _shapeData.Add(new EllipseDrawShape(rect, outline, fill));
        }

        public void DrawPath(DrawingPath path, Pen outline)
        {
            // One call may add several shapes: one per path run, plus any ellipse, rectangle or
            // nested-path shapes.
            _shapeData.AddRange(DrawingPathDrawer.Draw(path, outline, null));
        }

        public void DrawPath(DrawingPath path, Brush fill)
        {
            _shapeData.AddRange(DrawingPathDrawer.Draw(path, null, fill));
        }

        public void DrawPath(DrawingPath path, Pen outline, Brush fill)
        {
            _shapeData.AddRange(DrawingPathDrawer.Draw(path, outline, fill));
        }

        public void DrawAtom(string atomId, List<AtomRenderData> renderData)
        {
            _shapeData.Add(new AtomDrawShape(atomId, renderData));
        }

        /// <summary>
        /// Returns the live list, not a copy, so later Draw calls show up in a list already handed
        /// out.
        /// </summary>
        public List<IDrawShape> GetShapeData() => _shapeData;
    }

    /// <summary>
    /// Font is null when the shape is made through the DrawText overload without a font.
    /// </summary>
    public class TextDrawShape : IDrawShape
    {
        public ShapeDrawType Type => ShapeDrawType.Text;

        public AtomRectF Rect { get; set; }

        public System.Drawing.Color TextColor { get; set; }

        public string Text { get; set; }

        public AtomFont Font { get; set; }

        public void Dispose()
        {
        }
    }
}
