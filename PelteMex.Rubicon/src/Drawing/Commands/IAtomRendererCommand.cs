using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Hides away that AtomRenderer.RedrawCommands require different return types.
    /// Renderers can process then commands however needed, let this interface hide away
    /// the details of what type and how to get the return value.
    /// The AtomCommands call into such a AtomRedrawCommands and get the result back to render.
    /// </summary>
    public interface IAtomRendererCommand
    {
        /// <summary>
        /// Useful for identifying the commands by their type in a collection.
        /// </summary>
        AtomCommandType Type { get; }

        /// <summary>
        /// Used to optimize the number of draw passes. If one atom is fading we can queue everything else at the same time.
        /// </summary>
        /// <returns>A collection of atoms involved in this task</returns>
        IEnumerable<string> GetAffectedAtomsIds();
    }

    /// <summary>
    /// Typed form of a command, used when the sender waits for a value produced during rendering.
    /// </summary>
    public interface IAtomRendererCommand<TReturn> : IAtomRendererCommand
    {
        /// <summary>
        /// General purpose return value that can be passed back to the SendSyncCommand caller after the render has completed.
        /// </summary>
        TReturn Result { get; set; }
    }
}
