/*
 * One look of a theme class. It holds its own prop, chained to the class's prop, and a part list
 * that subclasses fill by part number. Drawing calls pass this prop and the caller's props to
 * ThemeHelper. DrawPart falls back to the class's part at the same index.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// One look of a theme class. Its prop takes the class's values where it sets none, and an
    /// atom's prop attached to it takes the subclass's. Parts the subclass does not make are drawn
    /// from the class's parts.
    /// </summary>
    public class ThemeSubClass : IThemeSubClass
    {
        protected ThemeClass _class;
        protected Theme _theme;
        protected ThemeProp _prop;
        protected string _name;
        protected ThemeSubClassId _id;
        /// <summary>
        /// Subclasses add their parts in their own constructors, after this base constructor has
        /// run, and a slot may be left null.
        /// </summary>
        protected List<ThemePart> _partList = new List<ThemePart>();
        protected ThemeIndexCollection<ThemePart> _parts;

        public ThemeSubClass(ThemeClass themeClass, string name, ThemeSubClassId id)
        {
            _class = themeClass;
            _theme = themeClass.Theme;
            _name = name;
            _id = id;
            // The class's prop becomes this prop's parent, so values this subclass leaves unset
            // come from the class.
            _prop = new ThemeProp(_theme, themeClass.Prop);
            _parts = new ThemeIndexCollection<ThemePart>(_partList);
        }

        public string Name
        {
            get { return _name; }
        }

        public ThemeSubClassId Id
        {
            get { return _id; }
        }

        public ThemeClass Class
        {
            get { return _class; }
        }

        public ThemeProp Prop
        {
            get { return _prop; }
        }

        public ThemeIndexCollection<ThemePart> Parts
        {
            get { return _parts; }
        }

        ThemeIndexCollection<IThemePart> IThemeSubClass.Parts
        {
            // Builds a fresh list on each call, so the returned collection does not follow later
            // changes to the part list.
            get { return new ThemeIndexCollection<IThemePart>(_partList.Cast<IThemePart>().ToList()); }
        }

        /// <summary>
        /// The atom's prop takes this subclass's values wherever it sets none of its own.
        /// </summary>
        public virtual void AttachProp(ThemeProp prop)
        {
            prop.Parent = _prop;
        }

        public virtual void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
        }

        public virtual void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            Draw(drawer, rect, props, state);
        }

        public virtual void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text)
        {
            // The text goes into the rectangle GetRect returns for ThemeRect.Text, so an override
            // of GetRect moves the text too.
            ThemeHelper.DrawThemeText(drawer, text, GetRect(ThemeRect.Text, rect, props), _prop, props, state);
        }

        /// <summary>
        /// Draws the subclass's part, or the class's where the subclass has none; a part neither
        /// has draws nothing.
        /// </summary>
        public virtual void DrawPart(ShapeDrawer drawer, int partIdx, Rectangle rect, ThemeProp props, ControlState state)
        {
            // The class's part is used only when the subclass's own slot is null.
            ThemePart part = _parts[partIdx] ?? _class.Parts[partIdx];
            if (part != null)
                part.Draw(drawer, rect, props, state);
        }

        public virtual void DrawLine(ShapeDrawer drawer, Point p1, Point p2, ThemeProp props, ControlState state)
        {
            // The border colour is adjusted for the state, while width and style come from this
            // prop together with the caller's props.
            Pen pen = new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(props), state), _prop.GetBorderWidth(props), _prop.GetBorderStyle(props));
            drawer.DrawLine(p1, p2, pen);
        }

        public virtual Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
        {
            return ThemeHelper.GetRect(rectType, rect, _prop, props);
        }

        public virtual TextFormatting GetTextFormatting(ThemeProp props)
        {
            return IThemeHelper.GetTextFormatting(_theme, _prop, props);
        }

        public int GetPartDimension(int partIdx, ThemePartDimension dim)
        {
            // Unlike DrawPart, this looks only at the subclass's own parts, and a null slot
            // reports 0.
            ThemePart part = _parts[partIdx];
            return part == null ? 0 : part.GetDimension(dim);
        }

        public virtual void UpdateCurVal()
        {
            _prop.UpdateCurVal();
            // Null slots are skipped.
            foreach (ThemePart part in _partList)
            {
                if (part != null)
                    part.UpdateCurVal();
            }
        }
    }
}
