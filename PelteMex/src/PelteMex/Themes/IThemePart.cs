namespace PelteMex.Themes
{
    /// <summary>
    /// One drawn part of a theme class or subclass (a frame, a tab, a check, ...).
    /// </summary>
    public interface IThemePart
    {
        string Name { get; }

        int GetDimension(ThemePartDimension dim);
    }
}
