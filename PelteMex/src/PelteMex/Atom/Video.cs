using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using PelteMex.Core;
using PelteMex.LWData;
using ProjectSys;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard.Media;

namespace PelteMex.Atom
{
    /// <summary>
    /// A page element that plays one media clip. It keeps the clip's id and resolved file name, a
    /// lazily built preview image, on-screen controls and a player that is created on demand. The
    /// player can be null until CreateMediaPlayer runs and after disposal, so most members check
    /// for null before using it.
    /// </summary>
    public class Video : AtomOpen
    {
        public static string XmlNode_Object = "video";


        private readonly string _currentVersion = "1.0";

        private AtomImage _previewImage;   // Media preview image
        private IVideoPlayerCommander _mediaPlayer; // player to control media playback
        private VideoPlayerControls   _controls; // Video controls ( key & UI )
        private string                _fileId;
        private string                _previewFrameId;
        private string                _filename;
        private bool                  _touchControl;
        private bool                  _wasPlaying;                        // when enabled/disabled, used to keep track of status during enable/disable
        /// <summary>
        /// loop the video.
        /// </summary>
        public bool _repeatVideo;
        /// <summary>
        /// Show media controls
        /// </summary>
        private bool _bShowControls;

        private bool _disposed;
        /// <summary>
        /// Background preview image
        /// </summary>
        public override AtomImage BackgroundAtomImage
        {
            get { return _previewImage; }
        }

        /// <summary>
        /// This is required to pick up video viewer's IVideoPlayerCommander
        /// </summary>
        public IVideoPlayerCommander MediaPlayer
        {
            get { return _mediaPlayer; }
        }

        ///<summary>The id of the media file.</summary>
        public string FileId
        {
            get { return _fileId; }
            set
            {
                _fileId = value;
                // The file name is always resolved from the id here. Setting FileId is the only
                // way besides a drop or copy that keeps _filename in step with _fileId.
                _filename = _mainWindow.MediaManager.GetEmbeddedFileName(_fileId);
            }
        }

        ///<summary>This image will be shown before video is played.</summary>
        public AtomImage PreviewImage
        {
            get
            {
                if (_previewImage == null)
                {
                    // if not using, or if we do not have an id, then load the standard image.
                    if (MainWindow.Mode != ApplicationMode.Use || MainWindow.IsPrint || string.IsNullOrWhiteSpace(_previewFrameId))
                    {
                        _previewImage = new AtomImage();
                        _previewImage.SetSymbolRef(AtomImageType.Normal, new SymbolReference(ImageFactory.LoadFromResource("PreviewImage")));
                    }
                    else
                    {
                        _previewImage = new AtomImage(PreviewFrameId, MainWindow.MediaManager);
                    }
                }
                return _previewImage;
            }
        }

        /**
         * Normally its a good plan to have a frame generated for a thumbnail and it can be used instead 
         * of the preview image.  This requires creating the frame elsewhere and this method simply used it - if necessary.
         */
        public string PreviewFrameId
        {
            get { return _previewFrameId; }
            // The cached image is disposed and cleared so the next PreviewImage read rebuilds it
            // from the new id. Invalidate then repaints with it.
            set { _previewFrameId = value; _previewImage?.Dispose(); _previewImage = null; Invalidate(); }
        }

        public string Filename => _filename;

        public string MediaFileUri =>
            string.IsNullOrEmpty(_filename) ? string.Empty : AppMngr.MediaServiceManager.BuildUri(_filename);

        /// <summary>
        /// Play/Stop video when mouse clicked
        /// </summary>
        public bool TouchVideo
        {
            get { return _touchControl; }
            set { _touchControl = value; }
        }

        /// <summary>
        /// Need to have a serializable access method for this
        /// It could actually be _repeatVideo, but this basically takes 
        /// care of it right now
        /// </summary>
        public bool RepeatVideo
        {
            get { return _repeatVideo; }
            set
            {
                _repeatVideo = value;
                // The player only follows the flag in Use mode. CreateMediaPlayer copies the
                // current value when it builds the player, so a value set before the player exists
                // is not lost.
                if (MainWindow.Mode == ApplicationMode.Use) {
                    if (_mediaPlayer != null) {
                        _mediaPlayer.Repeat = value;
                    }
                }
                Invalidate();
            }
        }

        public bool PlayOnLoad
        {
            get;
            set;
        }

        /// <summary>
        /// Return true if video is muted, false otherwise.
        /// </summary>
        public bool Muted
        {
            get { return _mediaPlayer?.Muted ?? false; }
        }

        public string Current
        {
            get { return _mediaPlayer?.CurrentUri; }
        }

        /// <summary>
        /// Show media controls
        /// </summary>
        public bool ShowControls
        {
            get { return _bShowControls; }
            set {
                _bShowControls = value;
                // In Use mode the controls are shown or hidden at once to match the new flag.
                // ShowVideoControls(true) still hides them when the flag is false.
                if (MainWindow.Mode == ApplicationMode.Use) {
                    ShowVideoControls(true);
                }
                UpdateVideoPlayerControls();
            }
        }

        /// <summary>
        /// Return all properties exposed by Video object while in Designer/Select mode
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
            yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
            yield return new AtomPropertyDef("Selectable", AtomPropertyType.Selectable);
            // Scannable and PreviewFrameId are offered only to power users. Every other property
            // is always listed, in this order.
            if(LWDataManager.IsPowerUser)
                yield return new AtomPropertyDef(XmlNode_Scannable, AtomPropertyType.Scannable);
            yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
            yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef("FileId", AtomPropertyType.Video);
            if(LWDataManager.IsPowerUser)
                yield return new AtomPropertyDef("PreviewFrameId", AtomPropertyType.VideoPreview);
            yield return new AtomPropertyDef("TouchVideo", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("RepeatVideo", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("ShowControls", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
            yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);
        }

        // raised when the media player completes an item
        public event MediaPlayerEventHandler ItemCompleted;

        /// <summary>
        /// Create a video object with its player controls
        /// </summary>
        public Video(MainWindow mainWindow)
            : base(mainWindow)
        {
            this.Capabilities = Capability.Selectable | Capability.Editable | Capability.Modifiable | Capability.Movable | Capability.Saveable | Capability.Sizable;
            _controls = new VideoPlayerControls(this);
            PlayOnLoad = false;
        }

        //
        // Construction Helper
        //
        public Video(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
            : this(mainWindow)
        {
            this.Load(node, bDisplay);
        }

        /// <summary>
        /// Create the media player used for playback and hook up its events.
        /// </summary>
        public void CreateMediaPlayer() {
            // a nice central factory can have the location that creates media players
            _mediaPlayer = MediaPlayerFactory.Create(MainWindowHost, this);

            // If the player finishes, the control will need to be update. This notifies us when someone does the stop.
            _mediaPlayer.ItemLoaded += _mediaPlayer_ItemLoaded;
            _mediaPlayer.ItemCompleted += _mediaPlayer_ItemCompleted;
            // The player gets the current repeat setting because RepeatVideo only pushes later
            // changes to an existing player.
            _mediaPlayer.Repeat = this.RepeatVideo;
        }

        /// <summary>
        /// Play the media asset
        /// </summary>
        public bool Play() {
            // even if file has been loaded, and is already paused, we want to ensure the render method is appropriate.
            if (MaybeLoadFile(MediaFileUri, true)) {

                return true;
            }
            return false;
        }

        /// <summary>
        /// Prepare the media asset, but do not play
        /// </summary>
        public bool Preload() {
            return MaybeLoadFile(MediaFileUri, false);
        }

        /// <summary>
        /// Stop the asset and reset back to the start
        /// </summary>
        public bool Stop() {
            // Without a loaded URI there is nothing to stop. The same guard in the methods below
            // makes them return false, 0 or None instead of reaching the player.
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri)) {
                return false;
            }

            if (_mediaPlayer.Stop()) {
                // After a successful stop the position is rewound to 0, so the next Play starts
                // from the beginning. Pause leaves the position where it is.
                _mediaPlayer.SetPosition(0);
                Invalidate();
                UpdateVideoPlayerControls();
                return true;
            }
            UpdateVideoPlayerControls();
            return false;
        }

        /// <summary>
        /// Pause the asset, don't reset back start
        /// </summary>
        public bool Pause() {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri)) {
                return false;
            }
            if (_mediaPlayer.Pause()) {
                Invalidate();
                UpdateVideoPlayerControls();
                return true;
            }
            UpdateVideoPlayerControls();
            return false;
        }

        /// <summary>
        /// Skip forward within video.
        /// </summary>
        /// <returns></returns>
        public bool JumpForward() {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri)) {
                return false;
            }
            if (_mediaPlayer.JumpForward()) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skip backward within video.
        /// </summary>
        /// <returns></returns>
        public bool JumpReverse() {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri)) {
                return false;
            }
            if (_mediaPlayer.JumpReverse()) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the current position in the playing video.
        /// </summary>
        public long GetPosition() {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri)) {
                return 0;
            }
            return _mediaPlayer.GetPosition();
        }

        /// <summary>
        /// Get the full length of the video.
        /// </summary>
        public long GetDuration() {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri)) {
                return 0;
            }
            return _mediaPlayer.GetDuration();
        }

        /// <summary>
        /// Set the position within the video.
        /// </summary>
        public bool SetPosition(long pos) {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri)) {
                return false;
            }
            return _mediaPlayer.SetPosition(pos);
        }

        /// <summary>
        /// Restart playing after done
        /// </summary>
        public bool Restart() {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri)) {
                return false;
            }
            // The controls are refreshed before the restart call, so they show the state from just
            // before the restart.
            UpdateVideoPlayerControls();
            return _mediaPlayer.Restart();
        }

        /// <summary>
        /// Allow Designer to pick up video state, this could be part of asynchronous
        /// architecture.
        /// </summary>
        public PlayerState GetState() {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri)) {
                return PlayerState.None;
            }
            return _mediaPlayer.GetState();
        }

        /// <summary>
        /// Return player status
        /// </summary>
        /// <returns></returns>
        public IPlayerStatus GetPlayerStatus() {
            return _mediaPlayer?.GetPlayerStatus();
        }

        /// <summary>
        /// Turn audio mute on/off
        /// </summary>
        public bool AudioMute(bool bMute) {
            // With no player, mute, volume and state queries report false or 0, but the controls
            // are still refreshed.
            bool bRetStatus = _mediaPlayer?.AudioMute(bMute) ?? false;
            UpdateVideoPlayerControls();
            return bRetStatus;
        }

        /// <summary>
        /// Get current mute setting
        /// </summary>
        public bool GetAudioMute() {
            return _mediaPlayer?.Muted ?? false;
        }

        /// <summary>
        /// Increase volume one step. This is controlled in the view control and we need to know how many steps.
        /// </summary>
        public bool VolumeUp() {
            bool bRetStatus = _mediaPlayer?.VolumeUp() ?? false;
            UpdateVideoPlayerControls();
            return bRetStatus;
        }

        public bool VolumeDown() {
            bool bRetStatus = _mediaPlayer?.VolumeDown() ?? false;
            UpdateVideoPlayerControls();
            return bRetStatus;
        }

        /// <summary>
        /// Set volume level
        /// </summary>
        public bool AudioVol(int vol) {
            bool bRetStatus = _mediaPlayer?.AudioVol(vol) ?? false;
            UpdateVideoPlayerControls();
            return bRetStatus;
        }

        /// <summary>
        /// Get volume level
        /// </summary>
        public int GetVolume() {
            return _mediaPlayer?.GetVolume() ?? 0;
        }

        /**
         * Internal interface.
         */
        private bool MaybeLoadFile(string mediaFileId, bool play) {
            // Nothing is loaded or played while printing. The preview image stands in for the
            // clip.
            if (MainWindow.IsPrint) {
                return false;
            }
            if (string.IsNullOrWhiteSpace(mediaFileId)) {
                return _mediaPlayer?.Unload() ?? false;
            }
            // if this media is already playing
            if (!string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri) && String.Compare(_mediaPlayer.CurrentUri, mediaFileId) == 0) {
                if (play) {
                    if (this._bShowControls && _controls != null) {
                        _controls.OnExternalPlay();
                    }
                    // Once this URI is loaded, play=true resumes it and play=false stops it
                    // instead of loading it again. The controls are told first, but only when they
                    // are shown.
                    return _mediaPlayer.Play();
                }
                else if (this._bShowControls && _controls != null) {
                    _controls.OnExternalStop();
                }
                return _mediaPlayer.Stop();
            }
            // else this is new media
            if (_mediaPlayer == null) {
                // New media needs an existing player. Nothing here creates one.
                return false;
            }
            if (!_mediaPlayer.Preload(mediaFileId, RepeatVideo)) {
                return false;
            }
            // This returns true when only a preload was asked for, or when the requested play
            // succeeded. For example, play=false gives true, play=true with Play() failing gives
            // false, and play=true with Play() succeeding gives true.
            return !(play && !_mediaPlayer.Play());
        }
        private void _mediaPlayer_ItemLoaded(IVideoPlayerCommander player, string mediaFileId) {
            UpdateVideoPlayerControls();
        }
        private void _mediaPlayer_ItemCompleted(IVideoPlayerCommander player, string mediaFileId) {
            // Subscribers hear of the completion before the rewind below, so they still see the
            // final position.
            if (ItemCompleted != null) {
                ItemCompleted(player, mediaFileId);
            }
            // Stop and rewind unless the video repeats.
            if (!this.RepeatVideo) {
                // Stop rewinds to 0 and refreshes the controls, so a clip that does not repeat
                // goes back to its start when it ends.
                Stop();
            }
        }

        public override string FriendlyObjectName => "Video";
        public override string XmlNode_ObjectProp => XmlNode_Object;

        /// <summary>
        /// See ScriptEventType.Selected
        /// </summary>
        public override ScriptEventType SupportedEventTypes => base.SupportedEventTypes | ScriptEventType.Selected;
        /// <summary>
        /// Video only supports Selected
        /// </summary>
        public override ScriptEventType DefaultEventType => ScriptEventType.Selected;

        protected override bool CanAddChild(Atom child, Type type) {
            return false;
        }

        public override bool Selectable
        {
            get
            {
                return this.HasCapability(Capability.Selectable);
            }
            set
            {
                if(value)
                    this.AddCapabilities(Capability.Selectable);
                else
                    this.RemoveCapabilities(Capability.Selectable);
                // A change in selectability changes which elements can be scanned, so scanning is
                // told to update.
                NotifyScanChange();
            }
        }

        /// <summary>
        /// Called when something is activated or deactivated for current page. When activated in use mode,
        /// the video controls are shown.
        /// </summary>
        public override void OnActivate(bool bActivate) {
            if(bActivate && (MainWindow.Mode == ApplicationMode.Use))
                ShowVideoControls(true);
        }

        /// <summary>
        /// Do not play or show video. This is called when object is enabled or disabled.
        /// </summary>
        protected override void OnEnabled(bool enabled) {
            // Enable and disable only affect playback in Use mode.
            if(MainWindow.Mode != ApplicationMode.Use)
                return;

            if(enabled) {
                // If it was playing when disabled, replay video
                if(_wasPlaying) {
                    Play();
                }
            }
            else {
                // Only the Running state counts as playing. A paused clip stays paused after it is
                // enabled again.
                PlayerState playerState = GetState();
                // Remember whether it is playing
                if(playerState == PlayerState.Running)
                    _wasPlaying = true;
                else
                    _wasPlaying = false;
                // If not stopped, pause video.
                if(playerState != PlayerState.Stopped)
                    Pause();
            }
        }

        /// <summary>
        /// Called when switching between design and select mode. Here we want to handle video control
        /// showing two/three buttons only in select mode.
        /// </summary>
        /// <param name="oldMode">Mode that we are switching from</param>
        /// <param name="newMode">Mode that we are switching to</param>
        public override void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode) {
            // Playback is stopped and rewound on every mode change before the controls are shown
            // or hidden.
            Stop();

            // In the select mode, hide three buttons(backward, forward, stop).
            ShowVideoControls(newMode == ApplicationMode.Use);
        }

        /// <summary>
        /// Show and hide controls
        /// </summary>
        /// <param name="bShow"></param>
        private void ShowVideoControls(bool bShow) {
            // The controls appear only when both the caller and the ShowControls setting allow
            // them. In every other case they are hidden.
            if(bShow && this.ShowControls) {

                _controls.ShowControls();
            }
            else {
                _controls.HideControls();
            }
        }

        /// <summary>
        /// Update video player controls
        /// </summary>
        private void UpdateVideoPlayerControls() {
            // We are done...update our player controls
            _controls?.UpdateUiStatus();
        }

        /// <summary>
        /// Designer uses this to allow interface operations
        /// </summary>
        /// <param name="p">MousePoint</param>
        /// <param name="bInDesignMode">Atom is in design mode, or it is in using(play) mode</param>
        /// <param name="cursor">Use this cursor, if not being used for touch control in run mode, (enabled, touchvideo flag )</param>
        /// <param name="bInEditableArea">Is this point in editable area</param>
        public override void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea) {
            if(!bInDesignMode) {
                // The hand cursor is shown only outside design mode and only when a click toggles
                // playback. In every other case the cursor passed in is left as it is.
                if(_touchControl) {
                    cursor = global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.Hand;
                }
            }
        }

        /// <summary>
        /// Call this to increase media file resource references
        /// </summary>
        /// <param name="context"></param>
        public override void IncrementReferences(MpsContext context) {
            base.IncrementReferences(context);

            // Each media id in use is registered under this element's path, so both the clip and
            // its preview frame are counted as referenced.
            if(!String.IsNullOrEmpty(_fileId))
                context.MediaManager.AddReference(_fileId, GetRefPath());

            if(!String.IsNullOrEmpty(_previewFrameId))
                context.MediaManager.AddReference(_previewFrameId, GetRefPath());
        }

        /// <summary>
        /// Load video attributes from specified XML node.
        /// 
        /// Note that this method doesn't load the actual media file. It is the responsiblity of
        /// other classes to do that when necessary.
        /// </summary>
        /// <param name="node">XML node that contains the video attribute</param>
        public override bool Load(XPathNavigator node, bool bDisplay) {
            XPathNodeIterator nodeIt = node.SelectChildren(XPathNodeType.Element);
            while(nodeIt.MoveNext()) {
                // Child element names are matched without regard to case, and unknown elements are
                // skipped. The FileId and PreviewFrameId setters run their side effects: the file
                // name is resolved and the cached preview is cleared.
                if (String.Compare(nodeIt.Current.Name, "fileName", StringComparison.OrdinalIgnoreCase) == 0) {
                    FileId = nodeIt.Current.GetAttribute(XmlAttr_Value, string.Empty);
                }
                else if (String.Compare(nodeIt.Current.Name, "previewId", StringComparison.OrdinalIgnoreCase) == 0) {
                    PreviewFrameId = nodeIt.Current.GetAttribute(XmlAttr_Value, string.Empty);
                }
                else if (String.Compare(nodeIt.Current.Name, "touchControl", StringComparison.OrdinalIgnoreCase) == 0) {
                    // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0". A missing or
                    // other value throws, so Load fails instead of choosing a default.
                    _touchControl = XmlConvert.ToBoolean(nodeIt.Current.GetAttribute(XmlAttr_Value, string.Empty));
                }
                else if (String.Compare(nodeIt.Current.Name, "repeatVideo", StringComparison.OrdinalIgnoreCase) == 0) {
                    RepeatVideo = XmlConvert.ToBoolean(nodeIt.Current.GetAttribute(XmlAttr_Value, string.Empty));
                }
                else if (String.Compare(nodeIt.Current.Name, "selectable", StringComparison.OrdinalIgnoreCase) == 0) {
                    Selectable = XmlConvert.ToBoolean(nodeIt.Current.GetAttribute(XmlAttr_Value, string.Empty));
                }
                else if (String.Compare(nodeIt.Current.Name, "ShowControls", StringComparison.OrdinalIgnoreCase) == 0) {
                    // The field is set directly, which skips the setter's work on the controls and
                    // player while loading.
                    this._bShowControls = XmlConvert.ToBoolean(nodeIt.Current.GetAttribute(XmlAttr_Value, string.Empty));
                }
                else if (String.Compare(nodeIt.Current.Name, AtomClosed.XmlNode_Object, StringComparison.OrdinalIgnoreCase) == 0) {
                    LoadAtomClosedToAtomOpen(nodeIt.Current, bDisplay);
                }
                else if (String.Compare(nodeIt.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase) == 0) {
                    base.Load(nodeIt.Current, bDisplay);
                }
            }
            // Load always reports success. Bad input surfaces as an exception from the conversions
            // above.
            return true;
        }

        /// <summary>
        /// Save video attributes to the given xml file.
        /// </summary>
        /// <param name="writer">
        /// Writer that they will be saved to.
        /// </param>
        public override void Save(XmlWriter writer) {
            // All values are written as children of one "video" element, and the base state is
            // nested inside it. Load reads these same element names.
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString("version", _currentVersion);
            writer.WriteAttributeString(XmlNode_Name, Name);

            Atom.WriteXmlValue(writer, "fileName", _fileId);
            Atom.WriteXmlValue(writer, "previewId", _previewFrameId);
            Atom.WriteXmlValue(writer, "touchControl", XmlConvert.ToString(_touchControl));
            Atom.WriteXmlValue(writer, "repeatVideo", XmlConvert.ToString(RepeatVideo));
            Atom.WriteXmlValue(writer, "selectable", XmlConvert.ToString(Selectable));
            Atom.WriteXmlValue(writer, "ShowControls", XmlConvert.ToString(ShowControls));

            base.Save(writer);

            writer.WriteEndElement();
        }

        public override void OnMouseUp(MouseEventArgs e) {
            if(!_touchControl)
                return;
            // toggle. If already playing, pause.
            if(GetState() != PlayerState.Running) {
                Play();
            }
            else {
                Pause();
            }
        }

        /// <summary>
        /// Set the drag as a copy operation when it enters this view.
        /// </summary>
        /// <param name="e">	Information about the state of the drag/drop operation and event.</param>
        public override void OnDragEnter(DragEventArgs e) {
            // Only a drag that carries a video is accepted, and it is accepted as a copy.
            if(e.Data.HasVideo()) {
                e.Effect = DragDropEffects.Copy;
            }
            else {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Set the video to the one that was dragged onto it.
        /// </summary>
        /// <param name="e">Information about the drag/drop operation and event.</param>
        public override void OnDragDrop(DragEventArgs e) {
            Page page = PageOf();
            if(page == null)
                return;

            // The change is wrapped in the pre-edit and post-edit calls with the same label, so
            // the host can record it as one page edit.
            MainWindowHost.OnPrePageEdit(page, "Drag & Drop");

            IDataObjectHelper data = e.Data;
            if(data.HasVideo()) {
                String fileName = data.GetVideo();
                if(!string.IsNullOrEmpty(fileName)) {
                    // Both fields are set here, with the id coming from a new embedded link,
                    // instead of going through the FileId setter.
                    _filename = fileName;
                    _fileId = MainWindow.MediaManager.CreateEmbeddedLink(fileName, null, EmbeddingLinkCreateOptions.None);
                }
            }

            MainWindowHost.OnPostPageEdit(page, "Drag & Drop");
        }

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy) {
            Video source = sourceAtom as Video;
            // A source that is not a Video is ignored completely, and the base copy is skipped as
            // well.
            if(source == null)
                return;

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
            _fileId = source._fileId;
            _filename = source._filename;
            _touchControl = source._touchControl;
            PreviewFrameId = source._previewFrameId;
            _bShowControls = source._bShowControls;
            // Repeat is copied through the property, so an existing player in Use mode follows the
            // new value.
            RepeatVideo = source.RepeatVideo;
        }

        /// <summary>
        /// True only if disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _disposed; }
        }

        /// <summary>
        /// External routine to dispose this item when MpsContext is disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The base class is disposed first, and this class's own cleanup runs only once
            // because of _disposed.
            base.Dispose(disposing);

            if(!_disposed) {
                if(disposing) {
                    // clean up controls
                    if(_controls != null) {
                        _controls.Dispose(disposing);
                        _controls = null;
                    }

                    if(_mediaPlayer != null) {
                        // The handlers are unhooked before the player is disposed, so no callback
                        // reaches a Video that is going away.
                        _mediaPlayer.ItemLoaded -= _mediaPlayer_ItemLoaded;
                        _mediaPlayer.ItemCompleted -= _mediaPlayer_ItemCompleted;
                        (_mediaPlayer as IDisposable)?.Dispose();
                        _mediaPlayer = null;
                    }
                }

                // The preview image is released on both dispose paths, not only when disposing is
                // true.
                if (_previewImage != null) {
                    _previewImage.Dispose();
                    _previewImage = null;
                }

                _disposed = true;
            }
        }

        static Color LetterBoxColor = Color.Black;

    }
}
