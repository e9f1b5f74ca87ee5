/*
 * Builds the symbol tool's atom and points it at the image chosen through SetCurrentImage. The
 * base class builds the atom from the tool's definition and then calls ApplyItem on it.
 */
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
    /// <summary>
    /// The symbol tool's atom showing the image dragged from the front end's image library.
    /// </summary>
    public class ImageToolProvider : DesignToolAtomToolProvider
    {
        private string _imageId;
        private string _name;
        private byte[] _data;
        private string _url;

        /// <summary>
        /// The values stay until the next call, so every atom built afterwards uses the same image.
        /// </summary>
        public void SetCurrentImage(string imageId, string name, byte[] data, string url)
        {
            _imageId = imageId;
            _name = name;
            _data = data;
            _url = url;
        }

        public ImageToolProvider(DesignMode designMode, ITranslationService translationService)
            : base(Tool(designMode, DesignToolType.SymbolTool), translationService)
        {
        }

        protected override void ApplyItem(PelteMex.Atom.Atom atom)
        {
            // Only a SmartSym atom gets the image, and only once an image id is set. Any other
            // atom, or a null id, leaves the atom as its definition made it.
            if (atom is PelteMex.Atom.SmartSym smartSym && _imageId != null)
            {
                // The image id becomes a symbol reference that is resolved through the window's
                // media manager.
                smartSym.SymbolRef = new SymbolReference(_imageId, 0, atom.MainWindow.MediaManager);
            }
        }
    }
}
