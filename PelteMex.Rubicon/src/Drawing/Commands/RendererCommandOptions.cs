/*
 * Bit flags for renderer commands that combine with OR; for example, Draw | Synchronous is 1 + 4 =
 * 5.
 */
using System;

namespace PelteMex.Rubicon.Drawing.Commands
{
    [Flags]
    public enum RendererCommandOptions
    {
        None = 0,
        Draw = 1 << 0,
        ForceDraw = 1 << 1,
        Synchronous = 1 << 2
    }
}
