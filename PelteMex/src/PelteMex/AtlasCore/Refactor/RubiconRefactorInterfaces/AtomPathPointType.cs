using System;

namespace PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// How a path point joins the one before it; Close ends the figure back at its start.
    /// </summary>
    [Flags]
    public enum AtomPathPointType
    {
        Start = 0,
        Line = 1,
        Close = 0x80,
    }
}
