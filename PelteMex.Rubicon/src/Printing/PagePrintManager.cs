/*
 * Loads the open project's page records, each into a new Page on the main window, and turns them
 * into the page lists, size lists and render data the host's print flow asks for.
 * GetPrintablePages hands out record ids as strings, and GetPageAtomSizes and PrintAllPages key on
 * those same ids; an id that matches no page falls back to the atom lookup. Output sizes come from
 * PrintPageSizeInfo.Create with the caller's options. PrintAllPages and CancelPrintTasks share the
 * _cancelled flag. Every Task returned is already complete, because the work runs on the calling
 * thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Prints the pages of the open activity, in tree order, each loaded into a page of its own.
    /// </summary>
    [RubiconObjectProxyable]
    public class PagePrintManager : IAtomPrintManager
    {
        private readonly MpsContext _projectContext;
        private readonly IMainWindowHost _mainWindowHost;
        private readonly AtomPrintDataGenerator _printDataGenerator;
        private readonly IAtomLookup _atomLookup;
        private bool _cancelled;

        public PagePrintManager(MpsContext projectContext, IMainWindowHost mainWindowHost,
            AtomPrintDataGenerator printDataGenerator, IAtomLookup atomLookup)
        {
            _projectContext = projectContext;
            _mainWindowHost = mainWindowHost;
            _printDataGenerator = printDataGenerator;
            _atomLookup = atomLookup;
        }

        /// <summary>
        /// Lazily yields each page record with a freshly loaded Page, and skips records whose
        /// LoadPage returns false. Every enumeration loads all pages again, so each public method
        /// pays the full load cost.
        /// </summary>
        private IEnumerable<(MpsPage record, Page page)> LoadPages()
        {
            foreach (var record in MpsFolder.GetPages(_projectContext.RootProject, true))
            {
                var page = new Page(_mainWindowHost.MainWindow);
                if (record.LoadPage(page))
                    yield return (record, page);
            }
        }

        public Task<IEnumerable<PrintPageInfo>> GetPrintablePages(PrintSize pageSize)
        {
            // ToList forces the loading here, so the returned task already holds the finished
            // list.
            var pages = LoadPages().Select(p => new PrintPageInfo
            {
                PageId = p.record.RecordID.ToString(),
                Name = p.record.Name,
                Width = p.page.Size.Width,
                Height = p.page.Size.Height
            }).ToList();
            return Task.FromResult<IEnumerable<PrintPageInfo>>(pages);
        }

        public Task<IEnumerable<AtomSizeInfo>> GetPageAtomSizes(IEnumerable<string> pageIds)
        {
            // the ids GetPrintablePages gave are the activity's pages; any other id is an atom on screen
            var pages = LoadPages().ToDictionary(p => p.record.RecordID.ToString(), p => p.page.Size);
            // A loaded page's size wins; otherwise the atom lookup is asked, and an id it cannot
            // find gives a null size that the Where drops. The result keeps the order of pageIds,
            // and a repeated id gives a repeated entry.
            var sizes = pageIds.Select(id => (id, size: pages.TryGetValue(id, out var size) ? size : _atomLookup.FindAtomById(id)?.Size))
                .Where(a => a.size != null)
                .Select(a => new AtomSizeInfo { AtomId = a.id, Width = a.size.Value.Width, Height = a.size.Value.Height })
                .ToList();
            return Task.FromResult<IEnumerable<AtomSizeInfo>>(sizes);
        }

        public IPagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Speak)
        {
            // A new generator on each call, sharing this manager's render data generator and atom
            // lookup.
            return new AtomPagePrintDataGenerator(options, _printDataGenerator, _atomLookup);
        }

        public Task<IEnumerable<PrintPageRenderData>> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Speak)
        {
            // Clearing the flag first means a cancel left over from an earlier print does not stop
            // this one.
            _cancelled = false;
            var printed = new List<PrintPageRenderData>();
            foreach (var (record, page) in LoadPages())
            {
                // Checked before each page, so pages rendered before the cancel are still
                // returned.
                if (_cancelled)
                    break;
                printed.Add(_printDataGenerator.GeneratePrintData(record.RecordID.ToString(), page, options));
            }
            return Task.FromResult<IEnumerable<PrintPageRenderData>>(printed);
        }

        public Task<IEnumerable<PrintPageSizeInfo>> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options)
        {
            // ToList computes the sizes once, so later enumeration does not recompute them.
            return Task.FromResult<IEnumerable<PrintPageSizeInfo>>(pages.Select(p => PrintPageSizeInfo.Create(p, options)).ToList());
        }

        /// <summary>
        /// Pages are scaled onto the paper, so zoom factors other than 1 are supported.
        /// </summary>
        public bool HasFixedContentSizes()
        {
            return true;
        }

        public void CancelPrintTasks()
        {
            // Read by PrintAllPages before it renders each page.
            _cancelled = true;
        }
    }
}
