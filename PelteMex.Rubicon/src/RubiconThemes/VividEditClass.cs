using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Text box class of the Vivid theme.
    /// </summary>
    public class VividEditClass : ThemeSetEditClass
    {
        public VividEditClass(Theme theme) : base(theme, ThemeSubClassGroup.DefaultGroup)
        {
        }
    }
}
