using System.Threading.Tasks;
using PelteMex.Atom;

namespace AtlasCore.Refactor.AppManager
{
    /// <summary>
    /// Prints a message window's text; the host registers the implementation with
    /// MessageWindowPrinterFactory.
    /// </summary>
    public interface IMessageWindowPrinter
    {
        Task Print(MessageWindow messageWindow);
    }
}
