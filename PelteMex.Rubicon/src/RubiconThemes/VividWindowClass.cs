using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Page class of the Vivid theme.
    /// </summary>
    public class VividWindowClass : ThemeSetWindowClass
    {
        public VividWindowClass(Theme theme) : base(theme, ThemeSubClassGroup.DefaultGroup)
        {
        }
    }
}
