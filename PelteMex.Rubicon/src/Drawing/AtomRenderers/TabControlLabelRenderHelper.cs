/*
 * Turns a tab's label atom into LabelRenderData by drawing its text content at the label's local
 * origin, over its StartLine to EndLine range, with no highlights.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    internal class TabControlLabelRenderHelper
    {
        private readonly Label _atom;

        public TabControlLabelRenderHelper(Label atom)
        {
            _atom = atom;
        }

        public LabelRenderData DrawTabLabel(AtomDC dc)
        {
            var labelRenderData = new LabelRenderData();
            // A suppressed or hidden label is only flagged invisible; its text shapes are still
            // built.
            if (_atom.SuppressDraw || _atom.Visible == false)
            {
                labelRenderData.Visible = false;
            }

            var bounds = _atom.LocalRect;
            labelRenderData.Shapes = _atom.TextContent.Draw(dc, bounds.X, bounds.Y, _atom.StartLine, _atom.EndLine, new System.Collections.Generic.List<TextHighlightRange>());
            return labelRenderData;
        }
    }
}
