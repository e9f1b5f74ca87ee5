namespace PelteMex.Core
{
    /// <summary>
    /// NotSet is last, as None is in VerticalJust, so the default value is Left.
    /// </summary>
    public enum HorizontalJust
    {
        Left,
        Center,
        Right,
        NotSet
    }
}
