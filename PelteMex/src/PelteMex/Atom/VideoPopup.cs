using System.Drawing;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using System.Threading.Tasks;

namespace PelteMex.Atom
{
    /// <summary>
    /// A popup container for full-screen videos that closes when the video completes.
    /// </summary>
    public class VideoPopup : Page
    {
        public delegate void VideoPopupCloseHandler();

        private Video _videoObj;
        private string _videoId;

        /// <summary>
        /// Full-screen popup hosting a single Video atom; playback starts when the popup is
        /// activated.
        /// </summary>
        public VideoPopup(MainWindow mainWindow, string videoId) : base(mainWindow)
        {
            Capabilities = Capability.Selectable | Capability.Focusable;
            _videoId = videoId;
            _videoObj = new Video(mainWindow);
            _videoObj.PlayOnLoad = true;
            _videoObj.FileId = videoId;
            _videoObj.ItemCompleted += _videoObj_ItemCompleted;
            AddChild(_videoObj);
        }

        /// <summary>
        /// Displays Popup on top of current page
        /// </summary>
        /// <param name="overlayColor">Background color</param>
        /// <param name="margin">Margin in pixels</param>
        /// <returns>An struct value representing how the dialog have ended</returns>
        public Task<DialogReturn> ShowDialog(Color overlayColor, int margin)
        {
            // With no file there is nothing to play, so the dialog returns Abort without being
            // shown.
            if (string.IsNullOrEmpty(_videoObj.FileId))
            {
                return Task.FromResult(DialogReturn.Abort);
            }
            // make popup size of the current page
            Rectangle bbox = _mainWindow.BoundingBox;
            Page page = _mainWindow.CurrentPage;
            if (page != null)
                bbox = page.ClientRect;
            // A negative margin leaves the page rectangle as is; a positive one shrinks every side
            // by that many pixels.
            if (margin >= 0)
            {
                bbox.Inflate(-margin, -margin);
            }
            BoundingBox = bbox;
            return ShowDialog(overlayColor, bbox.Location,
                HorizontalJust.Center, VerticalJust.Middle);
        }

        /// <summary>
        /// Displays Popup on top of current page
        /// </summary>
        /// <param name="overlayColor">Background color</param>
        /// <param name="rect">Dialog bounding box</param>
        /// <returns>An struct value representing how the dialog have ended</returns>
        public Task<DialogReturn> ShowDialog(Color overlayColor, Rectangle rect)
        {
            BoundingBox = rect; // must be set before child controls are created
            return ShowDialog(overlayColor, rect.Location,
                HorizontalJust.Center, VerticalJust.Middle);
        }

        private void _videoObj_ItemCompleted(IVideoPlayerCommander player, string mediaFileId)
        {
            // When the video ends, it is stopped and detached before closing, so the popup's own
            // Dispose still disposes it.
            _videoObj.Stop();
            RemoveChild(_videoObj);
            Close(DialogReturn.Ok);
        }

        public override void OnTransformChanged(AtomTransformType type)
        {
            base.OnTransformChanged(type);
            // Keeps the video filling the popup whenever its size or position changes.
            _videoObj.BoundingBox = LocalRect;
        }

        public override void OnActivate(bool bActivate)
        {
            if (bActivate)  // starting the movie play is delayed otherwise the image control gets created hidden
                _videoObj.Play();
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape closes with Ok, the same result as the video finishing.
                Close(DialogReturn.Ok);
                e.Handled = true;
            }
            else
                base.OnKeyDown(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (_videoObj != null)
            {
                _videoObj.ItemCompleted -= _videoObj_ItemCompleted;
                _videoObj.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
