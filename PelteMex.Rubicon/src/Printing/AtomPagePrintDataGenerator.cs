/*
 * Builds print data for one page: the constructor stores the print options, a print data generator
 * and an atom lookup, and PrintPage looks the page id up and passes the found atom, the id and the
 * stored options to the generator. Each call reuses the same options. When no atom has that id,
 * PrintPage returns null and the generator is not called.
 */
using System;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    [RubiconObjectProxyable]
    public class AtomPagePrintDataGenerator : IPagePrintDataGenerator, IDisposable
    {
        private readonly PagePrintOptions _options;
        private readonly AtomPrintDataGenerator _printDataGenerator;
        private readonly IAtomLookup _atomLookup;

        public AtomPagePrintDataGenerator(PagePrintOptions options,
            AtomPrintDataGenerator printDataGenerator,IAtomLookup atomLookup)
        {
            _options = options;
            _printDataGenerator = printDataGenerator;
            _atomLookup = atomLookup;
        }

        /// <summary>
        /// Returns null for an unknown id, so callers must handle a missing page.
        /// </summary>
        public PrintPageRenderData PrintPage(string pageId)
        {
            Atom.Atom pageAtom = _atomLookup.FindAtomById(pageId);
            if (pageAtom != null)
            {
                return _printDataGenerator.GeneratePrintData(pageId,pageAtom,_options);
            }
            return null;
        }

        /// <summary>
        /// Returns the same data as the single-argument overload for the same id.
        /// </summary>
        public PrintPageRenderData PrintPage(string pageId, PointF offset)
        {
            return PrintPage(pageId);
        }

        public void Dispose()
        {

        }

    }
}
