using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// One drawn part of a subclass or a class (a frame, a tab, a check, ...). Its prop takes the
    /// owner's values where it sets none; by default it draws its shape.
    /// </summary>
    public class ThemePart : IThemePart
    {
        protected ThemeSubClass _subClass;
        protected ThemeClass _class;
        protected Theme _theme;
        protected ThemeProp _prop;
        protected string _name;

        public ThemePart(ThemeSubClass subClass, string name)
            : this(subClass.Class, name, subClass.Prop)
        {
            _subClass = subClass;
        }

        public ThemePart(ThemeClass themeClass, string name)
            : this(themeClass, name, themeClass.Prop)
        {
        }

        ThemePart(ThemeClass themeClass, string name, ThemeProp parentProp)
        {
            _class = themeClass;
            _theme = themeClass.Theme;
            _name = name;
            _prop = new ThemeProp(_theme, parentProp);
        }

        public string Name
        {
            get { return _name; }
        }

        public ThemeProp Prop
        {
            get { return _prop; }
        }

        public virtual void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
        }

        public void Draw(ShapeDrawer drawer, Rectangle rect, ControlState state)
        {
            Draw(drawer, rect, null, state);
        }

        /// <summary>
        /// The thickness a part reserves in the layout; by default its border width.
        /// </summary>
        public virtual int GetPartThickness()
        {
            return _prop.BorderWidth;
        }

        public int GetDimension(ThemePartDimension dim)
        {
            return GetPartThickness();
        }

        /// <summary>
        /// Takes the given prop's values as this part's own.
        /// </summary>
        public virtual void UpdateProp(ThemeProp prop)
        {
            _prop.Copy(prop);
            _prop.UpdateCurVal();
        }

        public virtual void UpdateCurVal()
        {
            _prop.UpdateCurVal();
        }
    }
}
