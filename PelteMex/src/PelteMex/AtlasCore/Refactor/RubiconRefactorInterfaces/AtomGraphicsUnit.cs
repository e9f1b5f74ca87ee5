namespace PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// The unit a font size is given in.
    /// </summary>
    public enum AtomGraphicsUnit
    {
        World,
        Display,
        Pixel,
        Point,
        Inch,
        Document,
        Millimeter,
    }
}
