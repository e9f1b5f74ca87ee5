/*
 * Flags that choose which atoms a screen model collects, and flags that describe each collected
 * item. InputMethod.RebuildScreenModel adds GroupScan when not all children are included.
 */
namespace PelteMex.Atom;

using System;

[Flags]
public enum ScreenModelFlags
{
    Selectable = 0x0001,
    DragSource = 0x0002,
    DragTarget = 0x0004,

    GroupScan = 0x1000,
    CD_SCAN_GROUP = GroupScan,
}

[Flags]
public enum ScreenModelItemFlags
{
    None = 0,
    IsGroup = 0x0001,
    IsSelectable = 0x0002,
    IsDraggable = 0x0004,
    IsTarget = 0x0008,
    IsWindowWidget = 0x0010,
}
