/*
 * Handles drag items of type "draggable/Gadget" while the main window is in design mode: it points
 * GadgetToolProvider at the dragged gadget's id and attaches the provider to the drag data as an
 * IDesignToolProvider.
 */
using System;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Design.DesignToolProviders;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Input.DragHandlers;

namespace PelteMex.Rubicon.Design.DragHandlers
{
    public class GadgetDragItemHandler : IDragItemHandler
    {
        private readonly GadgetToolProvider _toolProvider;
        private readonly DesignMode _designMode;
        private readonly IMainWindowHost _mainWindow;

        public GadgetDragItemHandler(GadgetToolProvider toolProvider, DesignMode designMode, IMainWindowHost mainWindow)
        {
            _toolProvider = toolProvider;
            _designMode = designMode;
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// Returns true only for gadget items in design mode; any other mode or item type returns
        /// false and changes nothing.
        /// </summary>
        public bool ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper)
        {
            // only handle design mode events
            if (_mainWindow.Mode != ApplicationMode.Design)
            {
                return false;
            }

            // Every gadget drag event selects the gadget and attaches the provider. Only Drop
            // switches the current tool.
            if (item.Type == "draggable/Gadget")
            {
                _toolProvider.SetCurrentGadget(item.Id);

                dataObjectHelper.AddData<IDesignToolProvider>(_toolProvider);

                if (eventType == DragEventType.Drop)
                {
                    // The tool switch comes after SetCurrentGadget, so the provider already holds
                    // this item's id when the tool becomes Gadget.
                    _designMode.CurrentTool = DesignToolType.Gadget;
                }

                return true;
            }

            return false;
        }
    }
}
