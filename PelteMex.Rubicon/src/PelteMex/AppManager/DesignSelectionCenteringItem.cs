/*
 * Wraps a design selection as a centering item. The selection's atom goes to the base, and the
 * selection itself is kept alongside.
 */
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    public class DesignSelectionCenteringItem : CenteringItem
    {
        public DesignSelection Selection;
        public DesignSelectionCenteringItem(DesignSelection selection)
            : base(selection.Atom)
        {
            Selection = selection;
        }
    }
}
