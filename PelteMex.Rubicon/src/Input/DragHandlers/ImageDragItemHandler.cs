/*
 * Handles image drags in Design mode. The image tool provider is attached to the drag data and
 * loaded with the item's id, name, data and URL. On drop the current tool becomes SymbolTool;
 * other types or modes return false.
 */
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.Rubicon.Input.DragHandlers
{
    public class ImageDragItemHandler : IDragItemHandler
    {
        private readonly ImageToolProvider _toolProvider;
        private readonly DesignMode _designMode;
        private readonly IMainWindowHost _mainWindow;

        public ImageDragItemHandler(ImageToolProvider toolProvider, DesignMode designMode, IMainWindowHost mainWindow)
        {
            _toolProvider = toolProvider;
            _designMode = designMode;
            _mainWindow = mainWindow;
        }

        public bool ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper)
        {
            if (_mainWindow.Mode != ApplicationMode.Design)
                return false;

            if (item.Type == "draggable/Image")
            {
                dataObjectHelper.AddData<IDesignToolProvider>(_toolProvider);

                _toolProvider.SetCurrentImage(item.Id, item.Name, item.Data, item.Url);

                // SymbolTool is the tool selected here, the same one DragItemHandler selects for
                // symbols.
                if (eventType == DragEventType.Drop)
                    _designMode.CurrentTool = DesignToolType.SymbolTool;
                return true;
            }

            return false;
        }
    }
}
