using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Provides a common interface that Bli and Boe classes can implement for printing
    /// </summary>
    [RubiconObjectProxyable]
    public interface IAtomPrintManager
    {
        /// <summary>
        /// Gets an enumerable reference of the print pages that are available to render into images for printing.
        /// We'll move to a type of class for return that can be cross language accessible.
        /// </summary>
        /// <returns>An enumerable set of pages that are printable.</returns>
        Task<IEnumerable<PrintPageInfo>> GetPrintablePages(PrintSize pageSize);

        /// <summary>
        /// Get pertinent width and height information for an enumeration of atom ids, IE - pages or objects on screen to be printed.
        /// </summary>
        /// <param name="pageIds">An enumeration of atom ids we want size information about.</param>
        /// <returns>An enumeration of size information for each atom id we requested.</returns>
        Task<IEnumerable<AtomSizeInfo>> GetPageAtomSizes(IEnumerable<string> pageIds);

        /// <summary>
        /// Gets a <see cref="IPagePrintDataGenerator"/> instance for printing custom items.
        /// </summary>
        /// <param name="options">Options for draw the custom pages to render.</param>
        /// <returns>A generator that prints pages one at a time.</returns>
        IPagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Speak);

        /// <summary>
        /// Retrieves the printed pages as image streams that can be used to create PDF documents.  If the method does not find any printable 
        /// pages in the application it returns an empty enumerable collection, so do not rely on the return to be non-null. 
        /// 
        /// The optional mode parameter allows a LIVE instance of Rubicon that is loaded to print a single
        /// page to a stand alone version of Rubicon when the mode parameter is set to Stand alone. This fixed the issue with the print preview dialog:
        /// We need to change the current on screen page to the dialogs preview page, but also want to support printing while out instance of the page is on
        /// screen.
        /// </summary>
        /// <returns>Enumerable list of <see cref="PrintPageRenderData"/>, one entry for each page to print.</returns>
        Task<IEnumerable<PrintPageRenderData>> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Speak);

        /// <summary>
        /// Gets the output size information for each of the given pages with the given print options.
        /// </summary>
        Task<IEnumerable<PrintPageSizeInfo>> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options);

        /// <summary>
        /// Determines in the print manager supports zoom factors other than a 1.0 value for same sized pages.
        /// </summary>
        /// <returns>True when the print manager supports zoom factors besides a 1.0 on same sized page. False otherwise.</returns>
        bool HasFixedContentSizes();

        /// <summary>
        /// Issue a suspend command. Intended to halt image generatio for a print job.
        /// </summary>
        void CancelPrintTasks();
    }
}
