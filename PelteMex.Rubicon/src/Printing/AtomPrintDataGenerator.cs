using PelteMex.Rubicon.Drawing.RenderData;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Renders an atom (a page or an object on it) at the scale its print options give it.
    /// </summary>
    public class AtomPrintDataGenerator
    {
        private readonly IRenderDataGenerator _renderDataGenerator;

        public AtomPrintDataGenerator(IRenderDataGenerator renderDataGenerator)
        {
            _renderDataGenerator = renderDataGenerator;
        }

        public PrintPageRenderData GeneratePrintData(string pageId, Atom.Atom atom, PagePrintOptions options)
        {
            var size = PrintPageSizeInfo.Create(new AtomSizeInfo { AtomId = pageId, Width = atom.Size.Width, Height = atom.Size.Height }, options);
            return new PrintPageRenderData
            {
                PageId = pageId,
                Size = size,
                RenderData = _renderDataGenerator.GetRenderData(atom, size.Scale)
            };
        }
    }
}
