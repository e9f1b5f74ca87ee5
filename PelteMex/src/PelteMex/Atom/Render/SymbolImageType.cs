namespace PelteMex.Atom.Render
{
    /// <summary>
    /// How a symbol's picture is stored in its record; saved as one byte.
    /// </summary>
    public enum SymbolImageType : byte
    {
        Png,
        JpegStream,
        Emf,
        WmfStream
    }
}
