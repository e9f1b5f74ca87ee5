/*
 * Renders a single tab page. It borrows the theme helper of its parent TabControl and adds grid
 * lines when AtomOpenHelper asks for them. It draws the TABSEL part as the page background only
 * when the parent's theme uses parts. With a themed control the parent draws the chrome, so
 * Background stays null.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;


namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class TabRenderData : RenderData.AtomRenderData
    {
        public List<IDrawShape> Background { get; set; }
        public List<IDrawShape> GridLines { get; set; }

        /// <summary>
        /// Releases every grid-line and background shape; either list may be null.
        /// </summary>
        public override void Dispose()
        {
            Background?.ForEach(x => x.Dispose());
            GridLines?.ForEach(x => x.Dispose());
        }
    }

    internal class TabRenderer : AtomOpenRenderer<Atom.Tab>
    {
        private readonly Atom.Tab _atom;

        public TabRenderer(Atom.Tab atom) : base(atom)
        {
            _atom = atom;
        }
        protected override void OnDraw(AtomDC dc)
        {
            var renderData = new TabRenderData();            
            ThemePropHelper helper = null;
            if(_atom.Parent != null && _atom.Parent is Atom.TabControl)
            {
                helper = _atom.Parent.ThemePropHelper;
            }
            // A tab outside a TabControl returns before CompleteDraw, so no render data is
            // produced for it.
            if (helper == null)
            {
                return;
            }

            if (AtomOpenHelper.ShouldDrawGridLines(_atom, dc))
            {
                renderData.GridLines = AtomOpenHelper.DrawGridLines(_atom);
            }

            // Testing the parent's theme the same way TabControlRenderer does keeps the tab and
            // its control on the same drawing path.
            if (!(helper.SubClassId.SubClass is ThemedTabControl themedTabControl) || themedTabControl.UsesPartsToDraw)
            {
                renderData.Background = ThemePropHelperRenderer.DrawPart(helper, (int)ThemedTabControl.Parts.TABSEL, _atom.LocalRect,
                    !_atom.Enabled ? ControlState.csDisabled : ControlState.csNormal);
            }
            CompleteDraw(dc, renderData);
        }
    }
}
