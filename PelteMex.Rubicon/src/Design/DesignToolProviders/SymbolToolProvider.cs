/*
 * Builds the symbol tool's atom and points it at the symbol chosen through SetCurrentSymbol. The
 * base class creates the atom and then calls ApplyItem.
 */
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
    /// <summary>
    /// The symbol tool's atom showing the symbol dragged from the front end's symbol search.
    /// </summary>
    public class SymbolToolProvider : DesignToolAtomToolProvider
    {
        private string _symbolId;
        private string _name;

        public void SetCurrentSymbol(string symbolId, string name)
        {
            _symbolId = symbolId;
            _name = name;
        }

        /// <summary>
        /// This provider shares the symbol tool with ImageToolProvider; the two differ only in
        /// where the id comes from.
        /// </summary>
        public SymbolToolProvider(DesignMode designMode, ITranslationService translationService)
            : base(Tool(designMode, DesignToolType.SymbolTool), translationService)
        {
        }

        protected override void ApplyItem(PelteMex.Atom.Atom atom)
        {
            // The reference is set only on a SmartSym atom and only once a symbol id is set;
            // otherwise the atom is left as built.
            if (atom is PelteMex.Atom.SmartSym smartSym && _symbolId != null)
            {
                smartSym.SymbolRef = new SymbolReference(_symbolId, 0, atom.MainWindow.MediaManager);
            }
        }
    }
}
