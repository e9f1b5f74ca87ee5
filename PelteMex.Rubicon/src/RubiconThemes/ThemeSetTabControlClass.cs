using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Tab control class of the Compass and Flat themes: tabs in the theme's tab props, the selected
    /// tab, the body and the tab body in the props the theme gives them.
    /// </summary>
    public abstract class ThemeSetTabControlClass : ThemeTabControlClass
    {
        protected ThemeSetTabControlClass(Theme theme, ThemeSubClassGroup group) : base(theme)
        {
            AddSubClass(new DfltTabControl(this, new ThemeSubClassId(group)));
        }

        /// <summary>
        /// The theme's tab, selected tab, body and tab body props, in that order.
        /// </summary>
        protected abstract ThemeProp[] GetTabProps();

        private class DfltTabControl : ThemedTabControl
        {
            public DfltTabControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Tab Control", id)
            {
            }

            protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
            {
                ThemeProp[] props = ((ThemeSetTabControlClass)_class).GetTabProps();
                ThemePart part = new ThemePart(this, themedTabControlPart.ToString());
                switch (themedTabControlPart)
                {
                    case ThemedTabControlPart.TABSEL: part.UpdateProp(props[1]); break;
                    case ThemedTabControlPart.BODY: part.UpdateProp(props[2]); break;
                    case ThemedTabControlPart.TABBODY: part.UpdateProp(props[3]); break;
                    default: part.UpdateProp(props[0]); break;
                }
                return part;
            }
        }
    }
}
