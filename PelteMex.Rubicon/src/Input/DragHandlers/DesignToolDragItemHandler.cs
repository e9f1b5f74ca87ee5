/*
 * Handles drags of design tools in Design mode. It parses the dragged item's id as a tool type,
 * wraps that tool in a provider attached to the drag data, and on drop makes it the current tool.
 * Other item types, or any drag outside Design mode, return false so that another handler can take
 * the item.
 */
using System;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.Rubicon.Input.DragHandlers
{
    public class DesignToolDragItemHandler : IDragItemHandler
    {
        private readonly DesignMode _designMode;
        private readonly IMainWindowHost _mainWindow;
        private readonly ITranslationService _translationService;

        public DesignToolDragItemHandler(DesignMode designMode, IMainWindowHost mainWindow, ITranslationService translationService)
        {
            _designMode = designMode;
            _mainWindow = mainWindow;
            _translationService = translationService;
        }

        public bool ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper)
        {
            if (_mainWindow.Mode != Atom.ApplicationMode.Design)
                return false;

            if (item.Type == "draggable/DesignTool")
            {
                // The parse result is ignored. An id that does not parse leaves toolType at the
                // enum's default value, and that tool is used.
                Enum.TryParse(item.Id, out DesignToolType toolType);

                var toolProvider = new DesignToolAtomToolProvider(_designMode.DesignMngr.ToolList[toolType], _translationService);

                dataObjectHelper.AddData<IDesignToolProvider>(toolProvider);

                if (eventType == DragEventType.Drop)
                    _designMode.CurrentTool = toolType;
                // Returning true claims the item for every event type, not only for drop.
                return true;
            }

            return false;
        }
    }
}
