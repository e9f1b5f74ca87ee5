namespace PelteMex.Themes
{
    /// <summary>
    /// One class of a theme (window, button, ...): its subclasses and the parts they share.
    /// </summary>
    public interface IThemeClass
    {
        ThemeIndexCollection<IThemePart> Parts { get; }

        IThemeSubClass GetSubClass(ThemeSubClassId id);
    }
}
