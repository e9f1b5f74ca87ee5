namespace RubiconInterface.Javascript.AtlasMiddlewareInterface
{
    /// <summary>
    /// Names of the front end's middleware services that renderer services are registered under.
    /// </summary>
    public static class Atlas
    {
        public const string GetFilePaths = nameof(GetFilePaths);
        public const string PdfGeneratorService = nameof(PdfGeneratorService);
    }
}
