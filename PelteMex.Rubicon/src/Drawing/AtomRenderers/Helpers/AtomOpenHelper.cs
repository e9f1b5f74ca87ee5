/*
 * Produces design-time grid lines for an AtomOpen laid out as a grid, drawn as dashed,
 * half-transparent black shapes. ShouldDrawGridLines decides whether they are wanted, and
 * DrawGridLines builds them.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Helpers
{
    public static class AtomOpenHelper
    {
        /// <summary>
        /// Returns null if nothing was drawn
        /// </summary>
        public static List<IDrawShape> DrawGridLines(AtomOpen atom)
        {
            var shaper = new ShapeDrawer();

            var pen = new Shapes.Pen(Color.FromArgb(128, Color.Black), 1, ThemeLineStyle.Dash);

            // With a margin between cells, each cell is outlined on its own and each step includes
            // the margin. For example, a column width of 50 and a margin of 5 put cells at X, X+55
            // and X+110.
            if (atom.GridMargin > 0)
            {
                var rect = new Rectangle(atom.ClientRect.X, atom.ClientRect.Y, atom.GridColWidth, atom.GridRowHeight);
                for (int j = 0; j < atom.GridRows; j++)
                {
                    for (int i = 0; i < atom.GridColumns; i++)
                    {
                        ThemeHelper.DrawBorder(shaper, rect, pen);
                        rect.X += atom.GridColWidth + atom.GridMargin;
                    }
                    rect.X = atom.ClientRect.X;
                    rect.Y += atom.GridRowHeight + atom.GridMargin;
                }
            }
            else
            {
                // work in client space
                var rect = atom.ClientRect;
                
                // Without a margin, only the lines between cells are drawn, starting one cell in
                // from the client rect's left and top edges. For example, 3 rows of height 20 give
                // horizontal lines at Y+20 and Y+40.
                var x = atom.ClientRect.X + atom.GridColWidth;
                var y = atom.ClientRect.Y + atom.GridRowHeight;

                // -1 gets us rid of drawing on border
                for (int j = 0; j < atom.GridRows - 1; j++)
                {
                    shaper.DrawLine(
                        atom.ClientRect.X,
                        y,
                        rect.Width + atom.ClientRect.X,
                        y,
                        pen);
                    y += atom.GridRowHeight;
                }

                for (int i = 0; i < atom.GridColumns - 1; i++)
                {
                    shaper.DrawLine(
                        x,
                        atom.ClientRect.Y,
                        x,
                        rect.Height + atom.ClientRect.Y,
                        pen);
                    x += atom.GridColWidth;
                }
            }

            return shaper.GetShapeData();
        }

        /// <summary>
        /// True only for non-print DCs, on grid-layout atoms whose grid-lines option is visible.
        /// </summary>
        public static bool ShouldDrawGridLines(this AtomOpen atom, IAtomDC dc)
        {
            // if we are printing don't do this.
            return !dc.IsPrintDc &&
                atom.LayoutType == AtomLayoutType.Grid &&
                atom.IsOptionVisible(atom.GridLinesVisible);
        }
    }
}
