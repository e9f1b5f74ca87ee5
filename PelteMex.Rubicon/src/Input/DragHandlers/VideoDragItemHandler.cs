/*
 * Handles video drags in Design mode. It attaches the video tool provider to the drag data with
 * the item's id, name and URL, and selects the Video tool on drop. Non-video items and other modes
 * return false.
 */
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.Rubicon.Input.DragHandlers
{
    public class VideoDragItemHandler : IDragItemHandler
    {
        private readonly DesignMode _designMode;
        private readonly IMainWindowHost _mainWindow;
        private readonly VideoToolProvider _videoToolProvider;

        public VideoDragItemHandler(VideoToolProvider videoToolProvider, DesignMode designMode, IMainWindowHost mainWindow)
        {
            _videoToolProvider = videoToolProvider;
            _designMode = designMode;
            _mainWindow = mainWindow;
        }

        public bool ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper)
        {
            if (_mainWindow.Mode != ApplicationMode.Design)
                return false;

            if (item.Type == "draggable/Video")
            {
                dataObjectHelper.AddData<IDesignToolProvider>(_videoToolProvider);

                // The provider is set before the drop check, so every event type refreshes it with
                // the dragged video.
                _videoToolProvider.SetCurrentVideo(item.Id, item.Name, item.Url);

                if (eventType == DragEventType.Drop)
                    _designMode.CurrentTool = DesignToolType.Video;
                return true;
            }

            return false;
        }
    }
}
