/*
 * Script event types as bit flags. An owner combines them to state which events it supports, so
 * each type needs its own bit.
 */
namespace PelteMex.Atom;

using System;
using ProjectSys;

/// <summary>
/// Specifies the event types that are supported by an event owner object.
/// </summary>
[Flags]
public enum ScriptEventType
{
    None                   = 0x00000000,
    /// <summary>
    /// All sets every bit. It is written unchecked because 0xFFFFFFFF is larger than int allows,
    /// and as an int it reads as -1.
    /// </summary>
    All                    = unchecked((int)0xFFFFFFFF),

    /// <summary>
    /// Values can be tested with a mask: (Selected | Scanned) &amp; Scanned is nonzero, so Scanned
    /// is supported.
    /// </summary>
    Selected               = 0x00000001,
    Scanned                = 0x00000002,

    PageOpen               = 0x00000004,
    PageClose              = 0x00000008,

    DragStart              = 0x00000010,
    DragEnter              = 0x00000020,
    DragLeave              = 0x00000040,
    DragDrop               = 0x00000080,
    DragCancel             = 0x00000100,

    TargetStart            = 0x00000200,
    TargetEnter            = 0x00000400,
    TargetLeave            = 0x00000800,
    TargetAdd              = 0x00001000,
    TargetRemove           = 0x00002000,
    TargetCancel           = 0x00004000,

    RightSelected          = 0x00008000,
    Highlighted            = 0x00010000,
    Design                 = 0x00020000,

    ProjectClose           = 0x00040000,
    ActivityOpen           = 0x00080000,
    ActivityClose          = 0x00100000,

    WordListArrival        = 0x00200000,

    Reconfigure            = 0x00400000,
    Configure              = 0x00800000,

    Scroll                 = 0x01000000,

    /// <summary>
    /// The used bits run up to 0x02000000. A new type needs the next free bit so that it stays
    /// distinct within All.
    /// </summary>
    Localize               = 0x02000000
}
