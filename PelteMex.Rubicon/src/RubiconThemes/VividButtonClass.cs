using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Button class of the Vivid theme.
    /// </summary>
    public class VividButtonClass : ThemeSetButtonClass
    {
        public VividButtonClass(Theme theme) : base(theme, ThemeSubClassGroup.DefaultGroup)
        {
        }
    }
}
