/*
 * Forwards video-player control for one atom to a renderer through the window host's command
 * service. Each operation builds a VideoCommand, or a typed subclass that carries an argument,
 * addressed by AtomOwner.UniqueId. It sends the command with SendCommandSync and returns the
 * reply. Almost every call catches any exception and returns a fixed fallback instead, so callers
 * get false, 0, volume 100 or PlayerState.Closed when sending fails. CurrentUri is the only state
 * kept locally: Preload and OnItemLoaded set it, and OnItemCompleted reports it when it raises
 * ItemCompleted.
 */
using System;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AppManager;
using PelteMex.Rubicon.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.Core
{
    public class VideoPlayerRendererCommander : IVideoPlayerCommander
    {
        /// <summary>
        /// Raised by OnItemLoaded with the URI that was just reported as loaded.
        /// </summary>
        public event MediaPlayerEventHandler ItemLoaded;
        /// <summary>
        /// Raised by OnItemCompleted with CurrentUri, which is the URI from the latest successful
        /// Preload or OnItemLoaded.
        /// </summary>
        public event MediaPlayerEventHandler ItemCompleted;

        /// <summary>
        /// Null when the constructor received a host that is not a MainWindowHost. Every command
        /// call then throws inside its try and returns its fallback, while the Repeat setter throws
        /// to the caller.
        /// </summary>
        public MainWindowHost WndHost { get; }
        public Atom.Atom AtomOwner { get; }
        /// <summary>
        /// Set by a successful Preload, cleared to empty by a rejected one, and overwritten by
        /// OnItemLoaded.
        /// </summary>
        public string CurrentUri { get; private set; }

        public bool AudioOnly { get; }
        public string LastErrorMsg { get; }
        public int LastErrorCode { get; }

        public bool VideoVisible { get; set; }

        /// <summary>
        /// Reads and writes repeat mode on the renderer side. Nothing is cached here, so each get
        /// is a synchronous round trip.
        /// </summary>
        public bool Repeat
        {
            get
            {
                try
                {
                    VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.GetRepeat);
                    return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
                }
                catch
                {
                    // A failed query reports repeat as off.
                    return false;
                }
            }

            set
            {
                // Unlike the getter, the setter has no catch, so an exception from building or
                // sending the command reaches the caller. The bool reply is discarded.
                VideoCommand<bool> procCommand = new SetRepeatCommand(AtomOwner.UniqueId, value);
                WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
        }

        /// <summary>
        /// Read-only query; changing the mute state goes through AudioMute.
        /// </summary>
        public bool Muted
        {
            get
            {
                try
                {
                    VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.GetMuted);
                    return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool AudioMute(bool bMute)
        {
            try
            {
                VideoCommand<bool> procCommand = new SetMutedCommand(AtomOwner.UniqueId, bMute);
                // Returns the renderer's reply, so true means the renderer accepted the request,
                // not necessarily that audio is now muted.
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public bool AudioVol(int vol)
        {
            try
            {
                // The volume is passed through without any check, so any range limit is left to
                // the renderer.
                VideoCommand<bool> procCommand = new SetVolumeCommand(AtomOwner.UniqueId, vol);
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public int GetVolume()
        {
            try
            {
                VideoCommand<int> procCommand = new VideoCommand<int>(AtomOwner.UniqueId, AtomVideoCommandType.GetVolume);
                return WndHost.AtomCommandService.SendCommandSync<int>(procCommand);
            }
            catch
            {
                // Falls back to 100, the same volume that GetPlayerStatus reports when it fails.
                return 100;
            }
        }

        public bool Play()
        {
            try
            {
                VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Play);
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public bool Pause()
        {
            try
            {
                VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Pause);
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public bool Stop()
        {
            try
            {
                VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Stop);
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public long GetPosition()
        {
            try
            {
                VideoCommand<long> procCommand = new VideoCommand<long>(AtomOwner.UniqueId, AtomVideoCommandType.GetPosition);
                return WndHost.AtomCommandService.SendCommandSync<long>(procCommand);
            }
            catch
            {
                // A fallback of 0 cannot be told apart from a real position at the start of the
                // media; the same holds for GetDuration.
                return 0;
            }
        }

        public long GetDuration()
        {
            try
            {
                VideoCommand<long> procCommand = new VideoCommand<long>(AtomOwner.UniqueId, AtomVideoCommandType.GetDuration);
                return WndHost.AtomCommandService.SendCommandSync<long>(procCommand);
            }
            catch
            {
                return 0;
            }
        }

        public bool SetPosition(long pos)
        {
            try
            {
                VideoCommand<bool> procCommand = new SetPositionCommand(AtomOwner.UniqueId, pos);
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public bool VolumeUp()
        {
            try
            {
                VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.VolumeUp);
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public bool VolumeDown()
        {
            try
            {
                VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.VolumeDown);
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public bool JumpForward()
        {
            try
            {
                VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.JumpForward);
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public bool JumpReverse()
        {
            try
            {
                VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.JumpReverse);
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Implemented as Stop then Play. Play is sent only when Stop returned true, so a rejected
        /// Stop, or one whose exception was caught, yields false without any attempt to play.
        /// </summary>
        public bool Restart()
        {
            if (Stop())
                return Play();

            return false;
        }

        public PlayerState GetState()
        {
            try
            {
                VideoCommand<PlayerState> procCommand = new VideoCommand<PlayerState>(AtomOwner.UniqueId, AtomVideoCommandType.GetState);
                return WndHost.AtomCommandService.SendCommandSync<PlayerState>(procCommand);
            }
            catch
            {
                // Closed is the fallback state whenever the renderer cannot be asked.
                return PlayerState.Closed;
            }
        }

        public IPlayerStatus GetPlayerStatus()
        {
            try
            {
                VideoCommand<PlayerStatus> procCommand = new VideoCommand<PlayerStatus>(AtomOwner.UniqueId, AtomVideoCommandType.GetPlayerStatus);
                // The renderer replies with a concrete PlayerStatus, which is returned through the
                // IPlayerStatus interface.
                return WndHost.AtomCommandService.SendCommandSync<PlayerStatus>(procCommand);
            }
            catch
            {
                // This fallback snapshot matches the fallbacks of the single getters: Closed,
                // volume 100, not muted, zero position and duration, an empty URI and repeat off.
                return new PlayerStatus()
                {
                    PlayerState = PlayerState.Closed,
                    Volume = 100,
                    Muted = false,
                    Duration = 0,
                    PlaybackUri = string.Empty,
                    Position = 0,
                    Repeat = false
                };
            }
        }

        /// <summary>
        /// Asks the renderer to load the media with the given repeat flag, then records the URI
        /// locally according to the reply.
        /// </summary>
        public bool Preload(String MediaFileUri, bool repeat)
        {
            try
            {
                VideoCommand<bool> procCommand = new PreloadVideoCommand(AtomOwner.UniqueId, MediaFileUri, repeat);
                bool bPreload= WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
 
                if (bPreload)
                {
                    CurrentUri = MediaFileUri;
                    return true;
                }
                else
                {
                    // A false reply clears CurrentUri. An exception, caught below, leaves the
                    // previous CurrentUri unchanged.
                    CurrentUri = String.Empty;
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool Unload()
        {
            try
            {
                VideoCommand<bool> procCommand = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Unload);
                // CurrentUri is not cleared here, so after an unload it still names the last
                // loaded item.
                return WndHost.AtomCommandService.SendCommandSync<bool>(procCommand);
            }
            catch
            {
                return false;
            }
        }

        public VideoPlayerRendererCommander(IMainWindowHost wndHost, Atom.Atom atomOwner)
        {
            // The as-cast yields null rather than throwing when wndHost is another IMainWindowHost
            // implementation.
            WndHost = wndHost as MainWindowHost;
            AtomOwner = atomOwner;
        }

        public void OnItemLoaded(string eventArgs)
        {
            // The URI is stored before the event is raised, so handlers and a later
            // OnItemCompleted see the same value.
            CurrentUri = eventArgs;

            if (ItemLoaded != null)
            {
                ItemLoaded(this, CurrentUri);
            }
        }

        public void OnItemCompleted(string eventArgs)
        {
            // Raised with the stored CurrentUri; the eventArgs value is not used.
            if (ItemCompleted != null)
            {
                ItemCompleted(this, CurrentUri);
            }
        }
    }
}
