using System;

namespace PelteMex.Core
{
    /// <summary>
    /// How a VectorAnimation moves: easing at either end, and what happens at the goal.
    /// </summary>
    [Flags]
    public enum AnimFlag
    {
        None = 0,
        EaseIn = 1,
        EaseOut = 2,
        Loop = 4,
        Bounce = 8,
        Spring = 16
    }

    /// <summary>
    /// Running stays set while the animation moves; the changed bits (Result) report what moved
    /// and are cleared once they have been read after the end.
    /// </summary>
    [Flags]
    public enum AnimStatus
    {
        None = 0,
        Running = 1,
        VectorChanged = 2,
        OffsetChanged = 4,
        SizeChanged = 8,
        Result = VectorChanged | OffsetChanged | SizeChanged
    }

    public enum AnimResult
    {
        Done
    }
}
