using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    /// <summary>
    /// Draws a freeform button as its outline filled and stroked with its theme's colours; with
    /// fewer than three points it draws as a plain button.
    /// </summary>
    public class FreeformButtonRenderer : ButtonRenderer
    {
        private readonly FreeformButton _atom;

        public FreeformButtonRenderer(FreeformButton atom) : base(atom)
        {
            _atom = atom;
        }

        protected override void OnDraw(AtomDC dc)
        {
            if (_atom.Verticies.Items.Count < 3)
            {
                base.OnDraw(dc);
                return;
            }

            var drawer = new ShapeDrawer();
            ThemeHelper.DrawThemeShape(drawer, OutlinePath(_atom.Verticies), _atom.ThemePropHelper, null,
                _atom.Enabled ? _atom.State : ControlState.Disabled);
            CompleteDraw(dc, new ButtonRenderData { Background = drawer.GetShapeData() });
        }

        /// <summary>
        /// A Start point begins a figure, each other point adds a line from the one before, and a
        /// point with the Close flag ends its figure back at the first point.
        /// </summary>
        public static DrawingPath OutlinePath(VertexArray vertices)
        {
            var path = new DrawingPath();
            VertexArrayItem previous = null;
            foreach (var item in vertices.Items)
            {
                if (previous == null || (item.PointType & ~AtomPathPointType.Close) == AtomPathPointType.Start)
                {
                    path.StartFigure();
                }
                else
                {
                    path.AddLine(previous.X, previous.Y, item.X, item.Y);
                }

                previous = item;
                if ((item.PointType & AtomPathPointType.Close) != 0)
                {
                    path.CloseFigure();
                    previous = null;
                }
            }

            return path;
        }
    }
}
