/*
 * Prints a print manager's pages asynchronously under a title, with a chosen page scaling and
 * orientation.
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Printing
{
    public interface IAtomPrintService
    {
        Task PrintAsync(IAtomPrintManager printManager, string title, PrintPageScaling printPageScaling, bool landscape);
    }
}
