using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// This supports operation of the AtomRenderer (DrawCanvas) during run-time operation. All operations pass information on a command object,
    /// which is then passed to the DrawCanvas and queued to be executed on the next refresh.
    /// If a value is needed, you can call Sync instead, which will stall the queue and require the system to show a draw result.
    /// Use this interface for any message passing with the AtomRenderer with the exception of the DoubleBufferRenderer. It will drive the render system.
    /// </summary>
    public interface IAtomCommander
    {
        /// <summary>
        /// Optimal for most command instances.  Stuff it in the queue to be executed in the background.  Call Refresh to ensure processing.
        /// </summary>
        /// <param name="command">Draw command to execute.</param>
        void SendCommandAsync(IAtomRendererCommand command);

        /// <summary>
        /// Passes the command to the queue and waits for it to finish, blocking the queue to interrupt current processing.
        /// </summary>
        /// <param name="command">Draw command to execute.</param>
        /// <typeparam name="TReturn">The return type wrapped by an interface so executor don't have to be coupled with wrapper.</typeparam>
        /// <returns>Whatever could be supplied by the executor.</returns>
        TReturn SendCommandSync<TReturn>(IAtomRendererCommand<TReturn> command);
    }
}
