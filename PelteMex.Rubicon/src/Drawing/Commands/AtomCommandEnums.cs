/*
 * Groups the enumerations that tag renderer commands by kind and that track the stage of
 * multi-step operations such as content progress, video control, spraying, scanning and moving.
 */
namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// This is the type of IAtomRendererCommand.Type, so commands held in one collection can be
    /// told apart by kind.
    /// </summary>
    public enum AtomCommandType
    {
        None,
        Hover,
        Selected,
        Move,
        Marquee,
        MoveTarget,
        ShowPopupMenu,
        VideoCommand,
        ShowSymbolWindowCommand,
        FreeformCreationCommand,
        ContentProgress,
        ScanTool,
        Spray,
        Highlight,
        Zoom,
        PendingSelection,
        ArbitraryHighlights
    }

    public enum AtomContentProgressState
    {
        InProgress,
        Complete,
        Error
    }

    /// <summary>
    /// None is the default value 0, so an unset field reads as no video command.
    /// </summary>
    public enum AtomVideoCommandType
    {
        None,
        Preload,
        RegisterCallbacks,
        Play,
        Pause,
        JumpReverse,
        JumpForward,
        Stop,
        SetVolume,
        GetVolume,
        VolumeUp,
        VolumeDown,
        GetMuted,
        SetMuted,
        GetRepeat,
        SetRepeat,
        GetPosition,
        SetPosition,
        GetDuration,
        GetState,
        GetPlayerStatus,
        Unload
    }

    public enum AtomSprayState
    {
        Spray,
        Complete
    }

    public enum AtomScanState
    {
        ScanTool,
        Complete,
    }

    public enum AtomMoveState
    {
        Start,
        DoMove,
        EndMove
    }

    /// <summary>
    /// This enum is internal, unlike its siblings, so only code inside this assembly can use it.
    /// </summary>
    internal enum FreeformMoveState
    {
        Update,
        Complete,
        Cancel
    }
}
