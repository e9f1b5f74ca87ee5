namespace AtlasCore.Refactor.AppManager
{
    /// <summary>
    /// Prints a message window's text; the host registers the implementation with
    /// MessageWindowPrinterFactory.
    /// </summary>
    public interface IMessageWindowPrinter
    {
    }
}
