using PelteMex.LWData;

namespace PelteMex.Atom
{
    /// <summary>
    /// A word and the symbol found for it (null if none).
    /// </summary>
    public class SymbolatedTextPair
    {
        public string Text;
        public SymbolReference SymbolRef;

        public SymbolatedTextPair(string text, SymbolReference symbolRef)
        {
            Text = text;
            SymbolRef = symbolRef;
        }
    }
}
