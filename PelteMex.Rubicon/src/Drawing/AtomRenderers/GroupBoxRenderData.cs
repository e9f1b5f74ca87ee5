/*
 * Carries a group box's header border, header text and grid line shapes on top of the base render
 * data, and Dispose disposes every shape in whichever of the three lists is set.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class GroupBoxRenderData : AtomRenderData
    {
        public List<IDrawShape> HeaderBorder { get; set; }
        public List<IDrawShape> HeaderText { get; set; }
        public List<IDrawShape> GridLines { get; set; }

        public override void Dispose()
        {
            HeaderBorder?.ForEach(s => s.Dispose());
            HeaderText?.ForEach(s => s.Dispose());
            GridLines?.ForEach(s => s.Dispose());
        }
    }
}
