using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// The drawing context atoms render into. Nothing is drawn here: each renderer hands its
    /// atom's render data to AddRendererUpdate, and the front end draws the list that
    /// GetRenderUpdates returns. The context keeps the current transform and clip (both in
    /// screen coordinates) so renderers can tell whether their atom is visible and lies in the
    /// area to redraw.
    /// </summary>
    public class AtomDC : IAtomDC
    {
        /// <summary>
        /// The invalid area that stands for "redraw everything".
        /// </summary>
        public static readonly Rectangle InvalidateAll = new Rectangle(int.MinValue / 2, int.MinValue / 2, int.MaxValue, int.MaxValue);

        private readonly List<AtomRenderData> _renderUpdates = new List<AtomRenderData>();
        private readonly Dictionary<string, int> _renderIndex = new Dictionary<string, int>();
        private HashSet<string> _lastRenderedAtoms = new HashSet<string>();
        private Rectangle _invalidRect = Rectangle.Empty;
        private RectangleF _surface = InvalidateAll;
        private RectangleF _clip = InvalidateAll;
        private AtomMatrix _transform = new AtomMatrix();

        public AtomDC(ITextMeasurementService textMeasurementService)
        {
            TextMeasurementService = textMeasurementService;
        }

        public ITextMeasurementService TextMeasurementService { get; }

        public virtual bool IsPrintDc => false;

        /// <summary>
        /// Maps the current client space to the screen.
        /// </summary>
        public AtomMatrix Transform => _transform;

        /// <summary>
        /// Begins a render cycle: the updates of the last cycle are dropped, and only atoms whose
        /// clip meets invalidRect draw. lastRenderedAtoms names the atoms the front end already
        /// holds, so their images need not be sent again.
        /// </summary>
        public void StartNewRenderCycle(Rectangle invalidRect, IEnumerable<string> lastRenderedAtoms = null)
        {
            _invalidRect = invalidRect;
            _lastRenderedAtoms = lastRenderedAtoms == null ? new HashSet<string>() : new HashSet<string>(lastRenderedAtoms);
            _renderUpdates.Clear();
            _renderIndex.Clear();
            _transform = new AtomMatrix();
            _clip = _surface;
        }

        /// <summary>
        /// An atom drawn twice in one cycle keeps its first place in the list and its last data.
        /// </summary>
        public virtual void AddRendererUpdate(AtomRenderData renderData)
        {
            if (renderData.AtomId != null && _renderIndex.TryGetValue(renderData.AtomId, out int index))
            {
                _renderUpdates[index] = renderData;
                return;
            }

            if (renderData.AtomId != null)
            {
                _renderIndex[renderData.AtomId] = _renderUpdates.Count;
            }
            _renderUpdates.Add(renderData);
        }

        public List<AtomRenderData> GetRenderUpdates()
        {
            return new List<AtomRenderData>(_renderUpdates);
        }

        /// <summary>
        /// True when the current clip meets the area this cycle redraws.
        /// </summary>
        public bool IsInvalidated()
        {
            return _invalidRect == InvalidateAll || _clip.IntersectsWith(_invalidRect);
        }

        /// <summary>
        /// Whether the front end already holds the atom from an earlier cycle, so an unchanged
        /// image of it need not be sent again.
        /// </summary>
        public bool HasBeenRendered(Atom.Atom atom)
        {
            return _lastRenderedAtoms.Contains(atom.UniqueId);
        }

        public AtomDcState GetState()
        {
            return new AtomDcState { Transform = _transform.Clone(), Clip = _clip };
        }

        public void SetState(AtomDcState state)
        {
            _transform = state.Transform.Clone();
            _clip = state.Clip;
        }

        public void ResetClipping()
        {
            _clip = _surface;
        }

        public bool SetClientSpace(AtomMatrix transform, Size size)
        {
            return SetClientSpace(transform, new Rectangle(Point.Empty, size));
        }

        /// <summary>
        /// Enters a child space: transform maps it into the current space, and the clip narrows
        /// to clipRect (in the child space). False when nothing of it is left visible.
        /// </summary>
        public bool SetClientSpace(AtomMatrix transform, Rectangle clipRect)
        {
            var childTransform = transform.Clone();
            childTransform.Multiply(_transform, AtomMatrixOrder.Append);
            _transform = childTransform;
            _clip = RectangleF.Intersect(_clip, _transform.TransformRect(clipRect));
            return !_clip.IsEmpty;
        }

        public void Resize(Size size)
        {
            _surface = new RectangleF(PointF.Empty, size);
            _clip = RectangleF.Intersect(_clip, _surface);
        }

        public virtual void Dispose()
        {
            _renderUpdates.Clear();
            _renderIndex.Clear();
        }
    }
}
