using System;

namespace Briteza.Tts
{
    /// <summary>
    /// Used to dispatch an action back to the main thread. Some systems require certain operation run on the main thread.
    /// </summary>
    public interface ITtsMainThreadDispatcher
    {
        /// <summary>
        /// The action runs later on the host's main thread, not on the calling one.
        /// </summary>
        void RunOnMainThread(Action action);
    }
}
