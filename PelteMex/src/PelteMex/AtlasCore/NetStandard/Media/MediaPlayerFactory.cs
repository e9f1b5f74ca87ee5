using System;

using PelteMex.AppManager;

namespace PelteMex.AtlasCore.NetStandard.Media
{
    /// <summary>
    /// Makes the player behind a video atom. The host registers how its players are made, since
    /// playing is the host's work.
    /// </summary>
    public static class MediaPlayerFactory
    {
        private static Func<IMainWindowHost, global::PelteMex.Atom.Atom, IVideoPlayerCommander> _create;

        public static void Register(Func<IMainWindowHost, global::PelteMex.Atom.Atom, IVideoPlayerCommander> create)
        {
            _create = create;
        }

        /// <summary>
        /// Throws when no host has registered its players.
        /// </summary>
        public static IVideoPlayerCommander Create(IMainWindowHost wndHost, global::PelteMex.Atom.Atom atomOwner)
        {
            if (_create == null)
            {
                throw new InvalidOperationException("No media player has been registered.");
            }
            return _create(wndHost, atomOwner);
        }
    }
}
