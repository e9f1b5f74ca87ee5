namespace PelteMex.Themes
{
    /// <summary>
    /// An object whose looks come from a theme; it is told when one of its theme values changes.
    /// </summary>
    public interface IThemeable
    {
        void ThemePropUpdated();
    }
}
