/*
 * Turns a video atom into VideoRenderData. This covers a black frame, an optional control strip in
 * playback mode, the inset video rectangle, playback settings, an optional preview image and three
 * callbacks. The callbacks are built on the first draw and reused by every later one. One creates
 * the atom's media player when the rendering side reports it is ready, and the others forward item
 * loaded and completed events to that player. VideoRenderData owns the background shapes and the
 * preview image and releases them on Dispose.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Rubicon;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class VideoRenderData : AtomRenderData
    {
        public AtomBackgroundImageRenderData PreviewImage { get; set; }
        public List<IDrawShape> Background { get; set; }
        public AtomRect VideoRect { get; set; }
        public bool ShowControls { get; set; }
        public IRubiconCallback OnRendererReady { get; set; }
        public IRubiconCallback OnItemLoadedCallback { get; set; }
        public IRubiconCallback OnItemCompletedCallback { get; set; }
        public string VideoUri { get; set; }
        public bool Repeat { get; set; }
        public bool PlayOnLoad { get; set; }

        /// <summary>
        /// True when the atom's page is below a modal; an atom with no page counts as not obscured.
        /// </summary>
        public bool IsObscured { get; set; }

        public override void Dispose()
        {
            Background?.ForEach(x => x.Dispose());
            PreviewImage?.Dispose();
        }
    }
    
    public class VideoRenderer : AtomOpenRenderer<Video>
    {
        private readonly Video _atom;
        private readonly AtomBackgroundImageRenderer _backgroundRenderer = new AtomBackgroundImageRenderer();
        private IRubiconCallback _onRendererReady;
        private IRubiconCallback _onItemLoadedCallback;
        private IRubiconCallback _onItemCompletedCallback;

        public VideoRenderer(Video atom) : base(atom)
        {
            _atom = atom;
        }

        private void BuildCallbacks()
        {
            // All three callbacks are created together, so testing one of them is enough to build
            // them only on the first draw.
            if (_onItemLoadedCallback == null)
            {
                _onRendererReady = RubiconCallbackBuilder.Instance.Create<string>((_) =>
                {
                    _atom.CreateMediaPlayer();
                });

                _onItemLoadedCallback = RubiconCallbackBuilder.Instance.Create<string>((e) =>
                {
                    // The null-conditional drops events that arrive before CreateMediaPlayer has
                    // run.
                    _atom.MediaPlayer?.OnItemLoaded(e);
                });

                _onItemCompletedCallback = RubiconCallbackBuilder.Instance.Create<string>((e) =>
                {
                    _atom.MediaPlayer?.OnItemCompleted(e);
                });
            }
        }

        protected override void OnDraw(AtomDC dc)
        { 
            BuildCallbacks();

            var videoRenderData = new VideoRenderData()
            {
                OnRendererReady = _onRendererReady,
                OnItemLoadedCallback = _onItemLoadedCallback,
                OnItemCompletedCallback = _onItemCompletedCallback,            
                VideoUri = _atom.MediaFileUri,
                Repeat = _atom.RepeatVideo,
                PlayOnLoad = _atom.PlayOnLoad,
                IsObscured = _atom.PageOf()?.IsBelowModal() ?? false
            };            

            var rect = _atom.LocalRect;
            var shapeDrawer = new ShapeDrawer();

            // Draw the outline... this will be particularly handy when playback is disabled.
            shapeDrawer.DrawRect(rect, new Pen(Color.Black), new Brush(Color.Black));

            videoRenderData.ShowControls = false;
            // The control strip is laid out only in playback mode with ShowControls on; in any
            // other case the whole rect is video area.
            if(_atom.ShowControls && _atom.MainWindow.Mode == ApplicationMode.Playback)
            {
                Color frameColor = Color.FromArgb(255, 235, 241, 246);

                int heightOfControls = 65;

                // With a LocalRect of (0, 0, 320, 240), the video area shrinks to height 175 and
                // the strip becomes (0, 181, 320, 59): a 6-pixel gap, then 59 pixels of controls.
                rect.Height -= heightOfControls;

                // Build the video player controls.
                var playerRect = new Rectangle(rect.X, rect.Height + 6, rect.Width, heightOfControls - 6);
                videoRenderData.ShowControls = _atom.ShowControls;
                shapeDrawer.DrawRect(playerRect, new Pen(frameColor), new Brush(frameColor));

                // The video rectangle is inset 2 pixels on every side so the black outline shows
                // around it: (2, 2, 316, 171) in the example above.
                videoRenderData.VideoRect = new AtomRect(rect.X + 2, rect.Y + 2, rect.Width - 4, rect.Height - 4);
            }
            else
            {                
                // Without controls the same inset applies to the full rect, giving (2, 2, 316,
                // 236) for a 320 by 240 atom.
                videoRenderData.VideoRect = new AtomRect(rect.X + 2, rect.Y + 2, rect.Width - 4, rect.Height - 4);
            }
            videoRenderData.Background = shapeDrawer.GetShapeData();

            // Build the preview image
            _atom.PreviewImage.ImageWrap = AtomImageWrap.Tile;

            // The preview is built only when a normal-state image exists; the same background
            // renderer instance is reused for every draw.
            if (_atom.PreviewImage != null && _atom.PreviewImage.HasStateImage(ControlState.csNormal))
            {
                videoRenderData.PreviewImage = _backgroundRenderer.Draw(_atom, ControlState.csNormal, dc);
            }

            CompleteDraw(dc, videoRenderData);
        }
    }
}
