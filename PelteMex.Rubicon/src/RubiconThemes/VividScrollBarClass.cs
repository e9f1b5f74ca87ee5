using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// ScrollBar class of the Vivid theme.
    /// </summary>
    public class VividScrollBarClass : ThemeSetScrollBarClass
    {
        public VividScrollBarClass(Theme theme) : base(theme, ThemeSubClassGroup.DefaultGroup)
        {
        }
    }
}
