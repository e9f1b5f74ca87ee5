/*
 * Builds a control bar inside a Video atom and keeps it in step with the player. ShowControls
 * creates the timeline, buttons, volume slider and labels as children of the video, choosing which
 * optional controls fit its width. Each control is wired by assigning it through its property,
 * whose setter attaches an image, a translated audio cue and a select or value handler. The
 * handlers forward user actions to the video, and UpdateUiStatus redraws position, volume, mute
 * and repeat from the player's status, both on demand and from a 500 ms timer. HideControls
 * removes the children so ShowControls can rebuild them, and Dispose stops the timer and detaches
 * the handlers it tracks.
 */
using System;
using System.Drawing;
using System.Timers;
using Common.Base.DataTypes;
using CommonRefactor.Base.Threading;
using Common.NetStandard.RubiconInterface;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Themes;

namespace PelteMex.Atom
{
    public class VideoPlayerControls
    {
        /// <summary>
        /// CtrlMarginH also serves as a height: the timeline and repeat label are this tall, and
        /// the volume slider sits this far below the top of the button row.
        /// </summary>
        public const int CtrlMarginH = 15;
        public const int CtrlMarginW = 5;
        public const int PlayW = 72;
        public const int CtrlW = 55;
        public const int CtrlH = 35;
        /// <summary>
        /// Set by Dispose and checked by ProgressTimer_Tick, so a tick that arrives afterwards
        /// neither refreshes the controls nor restarts the timer.
        /// </summary>
        private bool _disposed;
        private System.Timers.Timer _progressTimer;
        private Video _videoBox;
        /// <summary>
        /// True between ShowControls and HideControls; each of those returns early when the flag
        /// already has the value it would set, so repeated calls add or remove nothing.
        /// </summary>
        private bool _controlsShown;
        private IPlayerStatus _currentStatus;
        private Button _playPauseBtn;
        private Button _stopBtn;
        private Button _jumpForwardBtn;
        private Button _jumpReverseBtn;
        private Button _volDownBtn;
        private Button _volUpBtn;
        private Button _repeatBtn;
        private Button _muteBtn;
        private DvScrollBar _volSlider;
        private DvScrollBar _timeLine;

        public bool ShowProgressText { get; private set; }
        public Label RepeatLabel { get; set; }
        public Label ProgressLabel { get; set; }

        /// <summary>
        /// Play/Pause button; can be null
        /// </summary>
        public Button PlayPauseBtn
        {
            get { return _playPauseBtn; }
            set
            {
                // Null only clears the reference. A non-null button gets its image, spoken cue and
                // select handler here, and ShowControls relies on this by assigning every new
                // control through its property.
                _playPauseBtn = value;
                if (_playPauseBtn != null)
                {
                    _playPauseBtn.OnButtonSelect += PlayBtn_OnButtonSelect;
                    _playPauseBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("PlayPause");
                    // Starts with the Play cue; PlayFile, the play button handler and
                    // UpdateUiStatus later switch it between Play and Pause.
                    _playPauseBtn.AudioCue = TextPlay();
                }
            }
        }

        /// <summary>
        /// Stop button; can be null
        /// </summary>
        public Button StopBtn
        {
            get { return _stopBtn; }
            set
            {
                _stopBtn = value;
                if (_stopBtn != null)
                {
                    _stopBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("Stop");
                    _stopBtn.AudioCue = TextStop();
                    _stopBtn.OnButtonSelect += StopBtn_OnButtonSelect;
                }
            }
        }

        /// <summary>
        /// Jump forward; can be null
        /// </summary>
        public Button JumpForwardBtn
        {
            get { return _jumpForwardBtn; }
            set
            {
                _jumpForwardBtn = value;
                if (_jumpForwardBtn != null)
                {
                    _jumpForwardBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("Forward");
                    _jumpForwardBtn.AudioCue = TextForward();
                    _jumpForwardBtn.OnButtonSelect += JumpForwardBtn_OnButtonSelect;
                }
            }
        }

        /// <summary>
        /// Jump backward; can be null
        /// </summary>
        public Button JumpReverseBtn
        {
            get { return _jumpReverseBtn; }
            set
            {
                _jumpReverseBtn = value;
                if (_jumpReverseBtn != null)
                {
                    _jumpReverseBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("Backward");
                    _jumpReverseBtn.AudioCue = TextReverse();
                    _jumpReverseBtn.OnButtonSelect += JumpReverseBtn_OnButtonSelect;
                }
            }
        }

        /// <summary>
        /// Volume down; can be null
        /// </summary>
        public Button VolDownBtn
        {
            get { return _volDownBtn; }
            set
            {
                _volDownBtn = value;
                if (_volDownBtn != null)
                {
                    _volDownBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("VolumeDown");
                    _volDownBtn.AudioCue = TextVolumeDown();
                    _volDownBtn.OnButtonSelect += VolDownBtn_OnButtonSelect;
                }
            }
        }

        /// <summary>
        /// Volume up; can be null
        /// </summary>
        public Button VolUpBtn
        {
            get { return _volUpBtn; }
            set
            {
                _volUpBtn = value;
                if (_volUpBtn != null)
                {
                    _volUpBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("VolumeUp");
                    _volUpBtn.AudioCue = TextVolumeUp();
                    _volUpBtn.OnButtonSelect += VolUpBtn_OnButtonSelect;
                }
            }
        }

        /// <summary>
        /// Repeat one item
        /// </summary>
        public Button RepeatBtn
        {
            get { return _repeatBtn; }
            set
            {
                _repeatBtn = value;
                if (_repeatBtn != null)
                {
                    // The first image always shows repeat as on, whatever RepeatVideo is; the next
                    // UpdateUiStatus replaces it with the image that matches status.Repeat.
                    _repeatBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("RepeatOn");
                    _repeatBtn.AudioCue = TextToggleRepeat();
                    _repeatBtn.OnButtonSelect += RepeatBtn_OnButtonSelect;
                }
            }
        }

        /// <summary>
        /// Mute button; can be null
        /// </summary>
        public Button MuteBtn
        {
            get { return _muteBtn; }
            set
            {
                _muteBtn = value;
                if (_muteBtn != null)
                {
                    // Starts with the unmuted image and the Mute cue; MuteBtn_OnButtonSelect and
                    // UpdateUiStatus swap both when the mute state changes.
                    _muteBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("UnMute");
                    _muteBtn.AudioCue = TextMute();
                    _muteBtn.OnButtonSelect += MuteBtn_OnButtonSelect;
                }
            }
        }

        /// <summary>
        /// Volume control slider; can be null
        /// </summary>
        public DvScrollBar VolSlider
        {
            get { return _volSlider; }
            set
            {
                _volSlider = value;
                if (_volSlider != null)
                {
                    // The volume slider is a horizontal progress bar without page scrolling;
                    // unlike TimeLine it has no TrackBar style.
                    _volSlider.Style = DvScrollBar.ScrollStyle.Horizontal | DvScrollBar.ScrollStyle.NoPageScroll | DvScrollBar.ScrollStyle.ProgressBar;
                    _volSlider.Set(0, 0, 100, 1, 1);
                    // Changes are ignored while the video is muted, as VolSlider_ValueChanged
                    // checks Muted before setting the volume.
                    _volSlider.ValueChanged += VolSlider_ValueChanged;
                }
            }
        }

        /// <summary>
        /// Time line slider
        /// </summary>
        public DvScrollBar TimeLine
        {
            get { return _timeLine; }
            set
            {
                _timeLine = value;
                if (_timeLine != null)
                {
                    // TrackBar is added here so the user can drag the timeline to seek.
                    _timeLine.Style = DvScrollBar.ScrollStyle.Horizontal | DvScrollBar.ScrollStyle.NoPageScroll | DvScrollBar.ScrollStyle.TrackBar | DvScrollBar.ScrollStyle.ProgressBar;
                    _timeLine.Set(0, 0, 100, 1, 1);
                    // TimeLine_ValueChanged treats Value as a percentage of the duration and seeks
                    // the video to it.
                    _timeLine.ValueChanged += TimeLine_ValueChanged;
                }
            }
        }

        /// <summary>
        /// Creates the controls only once per show cycle. The play, stop and mute buttons and the
        /// timeline always appear; repeat, the jump pair, the volume pair, the progress label and
        /// the volume slider appear only when the width allows.
        /// </summary>
        public void ShowControls()
        {
            // Without a video there is no bounding box to lay out in, so nothing is created.
            if (_videoBox == null) return;
            if (_controlsShown) return;

            const int progressw = 125;                      //progress label width
            const int volw = 90;                            //volume slider width
            const int repeatw = CtrlW + CtrlMarginW;        //repeat button including margin
            const int jumpw = 2*(CtrlW + CtrlMarginW);      //jump buttons including margins
            const int volbtnw = 2*(CtrlW + CtrlMarginW);    //volume buttons including margins

            int w = _videoBox.BoundingBox.Width;

            int xspace = 0;

            // This is the width of the full button row without the progress label and volume
            // slider: 2*5 + 72 + 7*(55+5) = 502. The seven CtrlW slots are stop, repeat, the two
            // jumps, the two volume buttons and mute.
            int reqw = 2*CtrlMarginW + PlayW + 7*(CtrlW + CtrlMarginW);
            // For example, a width of 800 passes all three tests (717, 592 and 502 are each less
            // than 800). A width of 600 gets the slider but no progress label. At 480, repeat is
            // dropped and reqw becomes 442, so the jump and volume buttons still fit.
            bool allshown = reqw + progressw + volw < w;
            bool halfshown = reqw + volw < w;
            bool showrepeat = reqw < w;
            // Each optional group that does not fit is removed from reqw before the next, narrower
            // test, so the groups are dropped in the order repeat, jump, volume.
            if (!showrepeat) reqw -= repeatw;
            bool showjump = reqw < w;
            if (!showjump) reqw -= jumpw;
            // When the jump buttons fit, reqw is unchanged, so the volume buttons fit too; they
            // can be dropped only after the jump buttons are.
            bool showvol = reqw < w;
            if (!showvol) reqw -= volbtnw;
            // Half of the unused width is added as a gap after the repeat slot and half after the
            // jump slot. At a width of 800: (800 - 717)/2 = 41 with integer division. The mute
            // button then ends at 799.
            xspace = (w - (reqw + (allshown ? progressw : 0) + (halfshown ? volw : 0)))/2;
            int x = CtrlMarginW;
            // The button row's top is 50 px above the bottom of the video. The timeline sits at
            // height - 65 with height 15, so it ends exactly where the row starts.
            int y = _videoBox.BoundingBox.Height - 50;

            _timeLine = new DvScrollBar(_videoBox.MainWindow);
            _timeLine.GenerateUniqueId(false);
            StyleAtom(_timeLine);
            SetCapabilities(_timeLine);
            // Assigning through the property is what attaches the style, range and ValueChanged
            // handler; the field assignment alone does not.
            TimeLine = _timeLine;
            _videoBox.AddChild(TimeLine);
            // The bounding box is set after AddChild and spans the video's full width, independent
            // of the button layout.
            TimeLine.BoundingBox = new Rectangle(0, _videoBox.BoundingBox.Height - 65, _videoBox.BoundingBox.Width, CtrlMarginH);
            
            _playPauseBtn = new Button(_videoBox.MainWindow);
            _playPauseBtn.GenerateUniqueId(false);
            StyleAtom(_playPauseBtn);
            SetCapabilities(_playPauseBtn);
            PlayPauseBtn = _playPauseBtn;
            _videoBox.AddChild(PlayPauseBtn);
            PlayPauseBtn.BoundingBox = new Rectangle(x, y, PlayW, CtrlH);
            x += PlayW + CtrlMarginW;
            
            _stopBtn = new Button(_videoBox.MainWindow);
            _stopBtn.GenerateUniqueId(false);
            StyleAtom(_stopBtn);
            SetCapabilities(_stopBtn);
            StopBtn = _stopBtn;
            _videoBox.AddChild(StopBtn);
            StopBtn.BoundingBox = new Rectangle(x, y, CtrlW, CtrlH);
            x += CtrlW + CtrlMarginW;
            
            // The repeat button's label is placed directly under it, within the 15 px below the
            // row.
            if (showrepeat)
            {
                _repeatBtn = new Button(_videoBox.MainWindow);
                _repeatBtn.GenerateUniqueId(false);
                StyleAtom(_repeatBtn);
                SetCapabilities(_repeatBtn);
                RepeatBtn = _repeatBtn;
                _videoBox.AddChild(RepeatBtn);
                RepeatBtn.BoundingBox = new Rectangle(x, y, CtrlW, CtrlH);
                // The label starts as a green "ON", matching the button's initial RepeatOn image;
                // UpdateUiStatus switches both to match the player.
                TextFormatting tf = new TextFormatting(new FontDescr("Gilroy", 10, AtomFontStyle.Bold), Color.FromArgb(0, 175, 102), Color.Transparent);
                RepeatLabel = new Label(_videoBox.MainWindow, "ON", tf,
                    PelteMex.Core.HorizontalJust.Center, PelteMex.Core.VerticalJust.Top,
                    new Rectangle(x, y + CtrlH, CtrlW, CtrlMarginH));
                RepeatLabel.GenerateUniqueId(false);
                _videoBox.AddChild(RepeatLabel);
                x += CtrlW + CtrlMarginW + xspace;
            }
            else x += xspace;

            if (showjump)
            {
                _jumpReverseBtn = new Button(_videoBox.MainWindow);
                _jumpReverseBtn.GenerateUniqueId(false);
                StyleAtom(_jumpReverseBtn);
                SetCapabilities(_jumpReverseBtn);
                JumpReverseBtn = _jumpReverseBtn;
                _videoBox.AddChild(JumpReverseBtn);
                JumpReverseBtn.BoundingBox = new Rectangle(x, y, CtrlW, CtrlH);
                x += CtrlW + CtrlMarginW;
            
                // The progress label sits between the two jump buttons and exists only when
                // allshown is true. UpdateUiStatus skips it when it is null.
                if (allshown)
                {
                    TextFormatting tf = new TextFormatting(new FontDescr("Gilroy", 11, AtomFontStyle.Regular), Color.Black, Color.Transparent);
                    ProgressLabel = new Label(_videoBox.MainWindow, "00:00 / 00:00", tf,
                        PelteMex.Core.HorizontalJust.Center, PelteMex.Core.VerticalJust.Middle,
                        new Rectangle(x, y, progressw, CtrlH));
                    ProgressLabel.GenerateUniqueId(false);
                    _videoBox.AddChild(ProgressLabel);
                    x += progressw;
                }
                _jumpForwardBtn = new Button(_videoBox.MainWindow);
                _jumpForwardBtn.GenerateUniqueId(false);
                StyleAtom(_jumpForwardBtn);
                SetCapabilities(_jumpForwardBtn);
                JumpForwardBtn = _jumpForwardBtn;
                _videoBox.AddChild(JumpForwardBtn);
                JumpForwardBtn.BoundingBox = new Rectangle(x, y, CtrlW, CtrlH);
                x += CtrlW + CtrlMarginW + xspace;
            }
            else x += xspace;

            if (showvol)
            {
                _volDownBtn = new Button(_videoBox.MainWindow);
                _volDownBtn.GenerateUniqueId(false);
                StyleAtom(_volDownBtn);
                SetCapabilities(_volDownBtn);
                VolDownBtn = _volDownBtn;
                _videoBox.AddChild(VolDownBtn);
                VolDownBtn.BoundingBox = new Rectangle(x, y, CtrlW, CtrlH);
                x += CtrlW + CtrlMarginW;
            
                // The slider goes between the volume buttons only when halfshown is true. It is 8
                // px tall and placed CtrlMarginH below the row top, so it is centred within the 35
                // px buttons.
                if (halfshown)
                {
                    _volSlider = new DvScrollBar(_videoBox.MainWindow);
                    _volSlider.GenerateUniqueId(false);
                    StyleAtom(_volSlider);
                    SetCapabilities(_volSlider);
                    VolSlider = _volSlider;
                    _videoBox.AddChild(VolSlider);
                    VolSlider.BoundingBox = new Rectangle(x, y + CtrlMarginH, volw, 8);
                    x += volw + CtrlMarginW;
                }
            
                _volUpBtn = new Button(_videoBox.MainWindow);
                _volUpBtn.GenerateUniqueId(false);
                StyleAtom(_volUpBtn);
                SetCapabilities(_volUpBtn);
                VolUpBtn = _volUpBtn;
                _videoBox.AddChild(VolUpBtn);
                VolUpBtn.BoundingBox = new Rectangle(x, y, CtrlW, CtrlH);
                x += CtrlW + CtrlMarginW;
            }

            // Mute is always placed last, after whatever optional groups were laid out.
            _muteBtn = new Button(_videoBox.MainWindow);
            _muteBtn.GenerateUniqueId(false);
            StyleAtom(_muteBtn);
            SetCapabilities(_muteBtn);
            MuteBtn = _muteBtn;
            _videoBox.AddChild(MuteBtn);
            MuteBtn.BoundingBox = new Rectangle(x, y, CtrlW, CtrlH);
            x += CtrlW + CtrlMarginW;

            _controlsShown = true;
        }
        
        public void StyleAtom(Atom atom)
        {
            // Looks up one fixed theme by GUID in the application's theme collection. Every
            // control passed in gets this theme.
            ITheme theme = _videoBox.AppMngr.Themes[new Guid("C2FDA14E-EECC-4C68-B0A1-D8FBC625ED14")];
            Color bgcolor = Color.FromArgb(255, 235, 241, 246);

            atom.Theme = theme;
            // The comparison is on the exact type, so only plain Buttons get the light background
            // and matching border; sliders and any subclass keep the theme's colours.
            if (atom.GetType() == typeof(Button))
            {
                atom.BgColor = bgcolor;
                atom.BorderColor = bgcolor;
            }
        }

        /// <summary>
        /// Applied to the buttons and sliders that ShowControls creates, but not to its labels.
        /// </summary>
        private void SetCapabilities(Atom atom)
        {
            atom.AddCapabilities(Capability.Selectable | Capability.SystemButton);
            atom.RemoveCapabilities(Capability.Saveable);
        }
        /// <summary>
        /// Stops the progress timer.
        /// </summary>
        internal void OnExternalStop()
        {
            // Only the timer is stopped; the video itself is not told to stop.
            _progressTimer.Stop();
        }

        /// <summary>
        /// Decides from the player state at the time of the call: the timer starts when the state
        /// is not Running and stops when it is. This is the same test PlayBtn_OnButtonSelect makes
        /// before it calls Play or Pause.
        /// </summary>
        internal void OnExternalPlay()
        {
            if(_videoBox.GetState() != PlayerState.Running)
            {
                _progressTimer.Start();
            }
            else
            {
                 _progressTimer.Stop();
            }
        }

        public void StartProgressTimer()
        {
            _progressTimer.Start();
        }

        /// <summary>
        /// Hides video player controls
        /// </summary>
        public void HideControls()
        {
            // Removes the buttons, timeline, slider and labels, clears their properties and
            // clears the shown flag, so ShowControls can rebuild afterwards.
            if (_videoBox == null) return;
            // If the controls are not shown, there is nothing to remove, so the method returns
            // here.
            if (!_controlsShown) return;

            _videoBox.RemoveChild(PlayPauseBtn);
            // Setting the property to null runs the setter's null branch, which attaches and
            // detaches nothing and only clears the reference.
            PlayPauseBtn = null;

            _videoBox.RemoveChild(StopBtn);
            StopBtn = null;

            _videoBox.RemoveChild(JumpForwardBtn);
            JumpForwardBtn = null;

            _videoBox.RemoveChild(JumpReverseBtn);
            JumpReverseBtn = null;

            _videoBox.RemoveChild(VolDownBtn);
            VolDownBtn = null;

            _videoBox.RemoveChild(VolUpBtn);
            VolUpBtn = null;

            _videoBox.RemoveChild(RepeatBtn);
            RepeatBtn = null;

            _videoBox.RemoveChild(MuteBtn);
            MuteBtn = null;

            _videoBox.RemoveChild(TimeLine);
            TimeLine = null;

            _videoBox.RemoveChild(VolSlider);
            VolSlider = null;

            _videoBox.RemoveChild(RepeatLabel);
            RepeatLabel = null;

            _videoBox.RemoveChild(ProgressLabel);
            // With the labels cleared, UpdateUiStatus skips them until ShowControls creates new
            // ones.
            ProgressLabel = null;

            _controlsShown = false;
        }

        /// <summary>
        /// Constructs the player controls for a video atom.
        /// </summary>
        /// <param name="videoBox">video atom object</param>
        public VideoPlayerControls(Video videoBox)
        {
            _videoBox = videoBox;
            // Subscribing here means the controls refresh when a non-repeating item finishes, even
            // before ShowControls runs.
            _videoBox.ItemCompleted += CurPlayer_ItemCompleted;
            _progressTimer = new System.Timers.Timer();
            // The timer is created stopped and fires every 500 ms once started.
            _progressTimer.Interval = 500;
            _progressTimer.Elapsed += ProgressTimer_Tick;
            // Setting SynchronizingObject makes System.Timers.Timer raise Elapsed through this
            // ISynchronizeInvoke, instead of directly on a thread-pool thread.
            _progressTimer.SynchronizingObject = new SynchronizationContextInvoke(_progressTimer);
        }

        /// <summary>
        /// Method plays a media file
        /// </summary>
        /// <param name="file">Id of the file to be played</param>
        /// <returns>true if file plays, else false</returns>
        public bool PlayFile(string file)
        {
            // Returns false only when there is no video; otherwise it returns true without
            // checking whether playback started.
            if (_videoBox == null) return false;

            _videoBox.FileId = file;
            _videoBox.Play();

            if (PlayPauseBtn != null)
            {
                // The cue is set to Pause right away; UpdateUiStatus then recomputes it from the
                // player state.
                PlayPauseBtn.AudioCue = TextPause();
            }
            UpdateUiStatus();
            return true;
        }

        private void CurPlayer_ItemCompleted(IVideoPlayerCommander player, string item)
        {
            // When repeat is on, the item restarts, so the display is left to the progress timer.
            if (!player.Repeat)
            {
                UpdateUiStatus();
            }
        }

        private void PlayBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            if (_videoBox == null) return;
            // The toggle is decided by the current state: any state other than Running plays, and
            // Running pauses.
            if (_videoBox.GetState() != PlayerState.Running)
            {
                _progressTimer.Start();
                _videoBox.Play();
                if (VolSlider != null)
                {
                    // After playback starts, the slider is resynchronised to the player's actual
                    // volume.
                    VolSlider.Value = _videoBox.GetVolume();
                }
                PlayPauseBtn.AudioCue = TextPause();
            }
            else
            {
                _progressTimer.Stop();
                _videoBox.Pause();
                PlayPauseBtn.AudioCue = TextPlay();
            }
        }

        private void StopBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            if (_videoBox == null) return;
            // The timer is stopped before the video, so no tick refreshes the display during the
            // stop; the single UpdateUiStatus afterwards shows the stopped state.
            _progressTimer.Stop();
            _videoBox.Stop();
            UpdateUiStatus();
        }

        private void RepeatBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            if (_videoBox == null) return;
            // Only the flag is flipped here; the button image and label change in UpdateUiStatus,
            // which reads the repeat state from the player status.
            _videoBox.RepeatVideo = !_videoBox.RepeatVideo;
            UpdateUiStatus();
        }

        private void MuteBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            if (_videoBox == null) return;
            // Muted is read again after AudioMute, so the image and cue follow the state the video
            // reports, not the state that was requested.
            _videoBox.AudioMute(!_videoBox.Muted);
            if (_videoBox.Muted)
            {
                MuteBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("Mute");
                MuteBtn.AudioCue = TextUnmute();
            }
            else
            {
                MuteBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("UnMute");
                MuteBtn.AudioCue = TextMute();
            }
            if (VolSlider != null)
            {
                // The slider is disabled while muted, and VolSlider_ValueChanged also ignores
                // changes while muted.
                VolSlider.Enabled = !_videoBox.Muted;
            }
        }

        private void VolUpBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            if (_videoBox == null) return;
            _videoBox.VolumeUp();
        }

        private void VolSlider_ValueChanged(object sender, System.EventArgs e)
        {
            if (_videoBox == null) return;
            if (!_videoBox.Muted)
            {
                _videoBox.AudioVol(VolSlider.Value);
            }
        }

        private void VolDownBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            if (_videoBox == null) return;
            _videoBox.VolumeDown();
        }

        private void JumpForwardBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            if (_videoBox == null) return;
            _videoBox.JumpForward();
        }

        private void JumpReverseBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            if (_videoBox == null) return;
            _videoBox.JumpReverse();
        }

        private void TimeLine_ValueChanged(object sender, EventArgs e)
        {
            if (_videoBox == null) return;
            long duration = _videoBox.GetDuration();
            // A zero or negative duration means there is nothing to seek within, so the value is
            // ignored.
            if(duration <= 0) return;
            // Value is read as a percentage. For example, Value 25 with a duration of 600,000,000
            // gives a position of 150,000,000.
            double newTime = ((double) TimeLine.Value/100)*((double) duration);
            _videoBox.SetPosition((long) newTime);
            if (VolSlider != null)
            {
                // After a seek, the volume slider is resynchronised from the player.
                VolSlider.Value = _videoBox.GetVolume();
            }
        }

        //Called when progressTimer ticks.
        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the update runs, so a slow update cannot overlap the next
            // tick.
            _progressTimer.Stop();
            // This return comes before the try block, so after Dispose the finally block does not
            // run and the timer stays stopped.
            if(_disposed) return;
            try
            {
                UpdateUiStatus();
            }
            finally
            {
                // The timer restarts even if UpdateUiStatus throws, so one failed refresh does not
                // end the periodic updates.
                _progressTimer.Start();
            }
        }

        /// <summary>
        /// UpdateUiStatus
        /// </summary>
        public void UpdateUiStatus()
        {
            // Without a video there is no status to read, so this call does nothing.
            if (_videoBox != null)
            {
                UpdateUiStatus(_videoBox.GetPlayerStatus());
            }
        }

        private void UpdateUiStatus(IPlayerStatus status)
        {
            // A null status leaves every control unchanged.
            if (status == null)
            {
                _currentStatus = status;
                return;
            }

            // Play and Stop are enabled only while the video has a file name. Enabled is written
            // only when it differs from the wanted value.
            if (string.IsNullOrEmpty(_videoBox?.Filename))
            {
                if ((PlayPauseBtn != null) && (PlayPauseBtn.Enabled))
                {
                    PlayPauseBtn.Enabled = false;
                }
                if ((StopBtn != null) && (StopBtn.Enabled))
                {
                    StopBtn.Enabled = false;
                }
            }
            else
            {
                if ((PlayPauseBtn != null) && (!PlayPauseBtn.Enabled))
                {
                    PlayPauseBtn.Enabled = true;
                }
                if ((StopBtn != null) && (!StopBtn.Enabled))
                {
                    StopBtn.Enabled = true;
                }
            }

            if (PlayPauseBtn != null)
            {
                // The cue names the action the button will take next: Pause while Running, and
                // Play in every other state.
                PlayPauseBtn.AudioCue = status.PlayerState == PlayerState.Running ? TextPause() : TextPlay();
            }
            if (RepeatBtn != null)
            {
                // Each call builds a new format: bold green "ON" for repeat on, and bold black
                // "OFF" for repeat off.
                if (status.Repeat)
                {
                    TextFormatting tfOn = new TextFormatting(new FontDescr("Gilroy", 10, AtomFontStyle.Bold), Color.FromArgb(0, 175, 102), Color.Transparent);
                    RepeatBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("RepeatOn");
                    if (RepeatLabel != null)
                    {
                        RepeatLabel.Text = "ON";
                        RepeatLabel.SetTextFormat(tfOn);
                    }
                }
                else
                {
                    TextFormatting tfOff = new TextFormatting(new FontDescr("Gilroy", 10, AtomFontStyle.Bold), Color.Black, Color.Transparent);
                    RepeatBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("Repeat");
                    if (RepeatLabel != null)
                    {
                        RepeatLabel.Text = "OFF";
                        RepeatLabel.SetTextFormat(tfOff);
                    }
                }
            }
            if (MuteBtn != null)
            {
                if (status.Muted)
                {
                    MuteBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("Mute");
                    MuteBtn.AudioCue = TextUnmute();
                }
                else
                {
                    MuteBtn.Image = PelteMex.Atom.Render.ImageFactory.LoadFromResource("UnMute");
                    MuteBtn.AudioCue = TextMute();
                }
            }
            if (VolSlider != null)
            {
                // The slider value and enabled state are both taken from the status, so a mute
                // change made elsewhere shows up here.
                VolSlider.Set(status.Volume, true);
                VolSlider.Enabled = !status.Muted;
            }

            long position = status.Position;
            long duration = status.Duration;
            // Position as a percentage of duration. For example, a position of 300,000,000 with a
            // duration of 1,200,000,000 gives 25, which the timeline receives truncated to an int.
            double dpos = ((double)position/(double)duration)*100.0;
            // The TimeSpan(long) constructor reads its argument as 100 ns ticks, so 300,000,000 is
            // 30 s and 1,200,000,000 is 2 min.
            var ts = new TimeSpan(position);
            var tsDuration = new TimeSpan(duration);

            if (TimeLine != null)
            {
            	TimeLine.Set((int)dpos, true);
            }
            if (ProgressLabel != null)
            {
                // The hour format is chosen by the duration alone and used for both sides. For
                // example, "0:05:00 / 1:10:00" versus "00:30 / 02:00".
                if (tsDuration.Hours > 0)
                {
                    ProgressLabel.Text = ts.ToString(@"h\:mm\:ss") + " / " + tsDuration.ToString(@"h\:mm\:ss");
                }
                else
                {
                    ProgressLabel.Text = ts.ToString(@"mm\:ss") + " / " + tsDuration.ToString(@"mm\:ss");
                }
            }
        }

        private static string TextPlay()
        {
            // Each helper translates its key through TranslationService.Instance on every call, so
            // the cues use whatever translation is active at that moment.
            var translatableString = new TranslatableString("videoPlayerControls.play", "Play");
            return TranslationService.Instance.Translate(translatableString);
        }
        private static string TextPause()
        {
            var translatableString = new TranslatableString("videoPlayerControls.pause", "Pause");
            return TranslationService.Instance.Translate(translatableString);
        }
        private static string TextStop()
        {
            var translatableString = new TranslatableString("videoPlayerControls.stop", "Stop");
            return TranslationService.Instance.Translate(translatableString);
        }
        private static string TextReverse()
        {
            var translatableString = new TranslatableString("videoPlayerControls.reverse", "Reverse");
            return TranslationService.Instance.Translate(translatableString);
        }
        private static string TextForward()
        {
            var translatableString = new TranslatableString("videoPlayerControls.forward", "Forward");
            return TranslationService.Instance.Translate(translatableString);
        }
        private static string TextVolumeDown()
        {
            var translatableString = new TranslatableString("videoPlayerControls.volumeDown", "Volume Down");
            return TranslationService.Instance.Translate(translatableString);
        }
        private static string TextVolumeUp()
        {
            var translatableString = new TranslatableString("videoPlayerControls.volumeUp", "Volume Up");
            return TranslationService.Instance.Translate(translatableString);
        }
        private static string TextMute()
        {
            var translatableString = new TranslatableString("videoPlayerControls.mute", "Mute");
            return TranslationService.Instance.Translate(translatableString);
        }
        private static string TextUnmute()
        {
            var translatableString = new TranslatableString("videoPlayerControls.unmute", "Unmute");
            return TranslationService.Instance.Translate(translatableString);
        }
        private static string TextToggleRepeat()
        {
            var translatableString = new TranslatableString("videoPlayerControls.toggleRepeat", "Toggle Repeat");
            return TranslationService.Instance.Translate(translatableString);
        }

        public void Dispose(bool disposing)
        {
            // A second call does nothing.
            if (_disposed) return;

            if (disposing)
            {
                // The handlers are detached only when disposing is true and a video is present.
                // _disposed is set either way.
                if (_videoBox != null)
                {
                    _progressTimer.Stop();
                    _videoBox.ItemCompleted -= CurPlayer_ItemCompleted;
                    // Only the volume slider's handler is removed here; the handlers the other
                    // setters attached are not.
                    if (VolSlider != null)
                        VolSlider.ValueChanged -= VolSlider_ValueChanged;
                    _progressTimer.Elapsed -= ProgressTimer_Tick;
                }
            }
            // Once this is set, a tick already queued returns at the _disposed check without
            // restarting the timer.
            _disposed = true;
        }
    }
}
