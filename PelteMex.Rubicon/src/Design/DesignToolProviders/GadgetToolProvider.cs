/*
 * Builds the gadget tool's atom and names it after the gadget id that SetCurrentGadget set last.
 * The base class builds the atom and then calls ApplyItem on it.
 */
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
    /// <summary>
    /// The gadget tool's atom for the gadget dragged from the front end's toolbox.
    /// </summary>
    public class GadgetToolProvider : DesignToolAtomToolProvider
    {
        public string CurrentGadget { get; private set; }

        public void SetCurrentGadget(string gadgetId)
        {
            CurrentGadget = gadgetId;
        }

        /// <summary>
        /// When the design manager lists no gadget tool, the base class gets null and yields no
        /// atoms.
        /// </summary>
        public GadgetToolProvider(DesignMode designMode, ITranslationService translationService)
            : base(Tool(designMode, DesignToolType.Gadget), translationService)
        {
        }

        protected override void ApplyItem(PelteMex.Atom.Atom atom)
        {
            // With no gadget set, the atom keeps the name its definition gave it.
            atom.Name = CurrentGadget ?? atom.Name;
        }
    }
}
