/*
 * Handles symbol drags in Design mode. It attaches the shared symbol tool provider to the drag
 * data, points the provider at the dragged symbol, and switches to the symbol tool on drop. Items
 * of other types, or any drag outside Design mode, return false.
 */
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.Rubicon.Input.DragHandlers
{
    public class DragItemHandler : IDragItemHandler
    {
        private readonly SymbolToolProvider _toolProvider;
        private readonly DesignMode _designMode;
        private readonly IMainWindowHost _mainWindow;

        public DragItemHandler(SymbolToolProvider toolProvider, DesignMode designMode, IMainWindowHost mainWindow)
        {
            _toolProvider = toolProvider;
            _designMode = designMode;
            _mainWindow = mainWindow;
        }

        public bool ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper)
        {
            if (_mainWindow.Mode != ApplicationMode.Design)
                return false;

            if (item.Type == "draggable/Symbol")
            {
                dataObjectHelper.AddData<IDesignToolProvider>(_toolProvider);

                // The provider is updated on every event, so non-drop events already carry the
                // dragged symbol's id and name.
                _toolProvider.SetCurrentSymbol(item.Id, item.Name);

                if (eventType == DragEventType.Drop)
                    _designMode.CurrentTool = DesignToolType.SymbolTool;
                return true;
            }

            return false;
        }
    }
}
