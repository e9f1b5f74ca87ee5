/*
 * Builds render data for a tab's smart symbol. It adds the symbol image when a symbol is set and
 * shown. It adds the label's render data and both rectangles when the label is visible and the
 * layout allows a label. TabControlRenderer calls it once per tab.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    internal class TabControlSmartSymRenderHelper
    {
        private readonly Tab.TabSmartSym _atom;

        public TabControlSmartSymRenderHelper(Tab.TabSmartSym atom)
        {
            _atom = atom;
        }
        public TabSmartSymRenderData DrawTabSmartSym(AtomDC dc)
        {
            var renderData = new TabSmartSymRenderData();
            // A null symbol yields default data with nothing drawn, so callers always receive an
            // object.
            if (_atom == null)
            {
                return renderData;
            }

            // An invisible symbol is flagged but still built, leaving the visibility decision to
            // whoever consumes the data.
            if (_atom.Visible == false)
            {
                renderData.Visible = false;
            }

            if (_atom.SymbolRef != null && _atom.SymbolVisible)
            {
                renderData.Image = SmartSymAtomHelper.GetImageDrawShape(_atom, dc);
            }

            // The label rectangles are set only here, so they stay at their defaults when the
            // label is hidden or the layout is NO_LABEL.
            if (_atom.GetLabel().IsVisible() && _atom.SymbolLayout != SmartSymLayout.NO_LABEL)
            {
                TabControlLabelRenderHelper labelHelper = new TabControlLabelRenderHelper(_atom.GetLabel());
                renderData.LabelRenderData = labelHelper.DrawTabLabel(dc);
                renderData.TabSpaceSymbolRect = _atom.BoundingBox;
                renderData.TabSpaceLabelRect = _atom.GetLabel().BoundingBox;
            }
            
            return renderData;
        }
    }
}
