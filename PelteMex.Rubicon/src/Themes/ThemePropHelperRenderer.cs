/*
 * Turns a ThemePropHelper into a list of draw shapes for a rectangle and control state. Each
 * drawing method makes a fresh ShapeDrawer and resolves the helper's subclass id. When that gives
 * a ThemeSubClass, the subclass draws; otherwise the helper itself is drawn as a plain theme shape
 * or text. The drawer's shape data is then returned. Clipping is resolved the same way but works
 * on an AtomDC directly.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Draws an atom's themed looks into draw shapes: through the subclass its prop is attached to,
    /// or, where the theme has none, as the prop's own shape.
    /// </summary>
    public static class ThemePropHelperRenderer
    {
        public static List<IDrawShape> Draw(ThemePropHelper helper, Rectangle rect, ControlState state)
        {
            ShapeDrawer drawer = new ShapeDrawer();
            // A null result or a subclass of another type falls through to the helper's own shape,
            // drawn with no override prop.
            ThemeSubClass subClass = helper.SubClassId.SubClass as ThemeSubClass;
            if (subClass != null)
                subClass.Draw(drawer, rect, helper, state);
            else
                ThemeHelper.DrawThemeShape(drawer, rect, helper, null, state);
            return drawer.GetShapeData();
        }

        public static List<IDrawShape> DrawPart(ThemePropHelper helper, int partIdx, Rectangle rect, ControlState state)
        {
            ShapeDrawer drawer = new ShapeDrawer();
            ThemeSubClass subClass = helper.SubClassId.SubClass as ThemeSubClass;
            // In the fallback partIdx is unused and the whole shape is drawn, as in Draw.
            if (subClass != null)
                subClass.DrawPart(drawer, partIdx, rect, helper, state);
            else
                ThemeHelper.DrawThemeShape(drawer, rect, helper, null, state);
            return drawer.GetShapeData();
        }

        /// <summary>
        /// The text takes its font from fontProps, the prop with its sizes in pixels.
        /// </summary>
        public static List<IDrawShape> DrawText(ThemePropHelper helper, Rectangle rect, ThemeProp fontProps, ControlState state, string text)
        {
            ShapeDrawer drawer = new ShapeDrawer();
            ThemeSubClass subClass = helper.SubClassId.SubClass as ThemeSubClass;
            if (subClass != null)
                subClass.DrawText(drawer, rect, fontProps, state, text);
            else
                ThemeHelper.DrawThemeText(drawer, text, rect, fontProps, null, state);
            return drawer.GetShapeData();
        }

        public static bool SetClientClipping(ThemePropHelper helper, AtomDC dc, AtomMatrix transform, Size clipSize,
            int clipMargin, ThemeClipContent clipContent)
        {
            ThemeSubClass subClass = helper.SubClassId.SubClass as ThemeSubClass;
            // The base prop is the subclass's when one is found, else the helper; the helper is
            // passed as the override prop either way.
            return ThemeHelper.SetClientClipping(dc, transform, clipSize, clipMargin, clipContent,
                subClass != null ? subClass.Prop : helper, helper);
        }
    }
}
