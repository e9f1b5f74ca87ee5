namespace PelteMex.Rubicon.Widgets
{
    /// <summary>
    /// Subgroups of the Standard subclass group.
    /// </summary>
    public static class StandardSubClasses
    {
        public const int Default = 0;
    }
}
