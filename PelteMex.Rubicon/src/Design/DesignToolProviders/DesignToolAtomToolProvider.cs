using System.IO;
using System.Xml.XPath;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
    /// <summary>
    /// Gives the atom a design tool makes, from the tool's atom definition, for a dragged tool.
    /// </summary>
    public class DesignToolAtomToolProvider : IDesignToolProvider
    {
        private readonly DesignTool _designTool;
        private readonly ITranslationService _translationService;

        public DesignToolAtomToolProvider(DesignTool designTool, ITranslationService translationService)
        {
            _designTool = designTool;
            _translationService = translationService;
        }

        /// <summary>
        /// None for a tool that defines no atom.
        /// </summary>
        public ToolItem[] GetToolAtoms(PelteMex.Atom.MainWindow mainWindow)
        {
            if (string.IsNullOrEmpty(_designTool?.AtomDefinition))
            {
                return new ToolItem[0];
            }
            // The definition is the atom's own element; the wrapper names its class and element.
            var atom = PelteMex.Atom.Atom.LoadDynamic(mainWindow, new XPathDocument(new StringReader(
                $"<atomwrapper class=\"{_designTool.Class}\" key=\"{_designTool.Key}\">{_designTool.AtomDefinition}</atomwrapper>")));
            if (atom == null)
            {
                return new ToolItem[0];
            }
            _designTool.ConfigureCreatedAtom?.Invoke(atom);
            ApplyItem(atom);
            return new[] { new ToolItem { TargetAtom = atom } };
        }

        /// <summary>
        /// The tool of that type in the design manager's list; null where the list has none.
        /// </summary>
        protected static DesignTool Tool(DesignMode designMode, DesignToolType type)
        {
            return designMode.DesignMngr.ToolList.TryGetValue(type, out var tool) ? tool : null;
        }

        /// <summary>
        /// Puts the dragged item on the atom the tool made.
        /// </summary>
        protected virtual void ApplyItem(PelteMex.Atom.Atom atom)
        {
        }

        public void CancelOp()
        {
        }

        public void CommitOp()
        {
        }
    }
}
